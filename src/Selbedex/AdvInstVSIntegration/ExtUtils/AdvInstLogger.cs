/*
 * Static logger that, once Enabled is set, writes each message with a timestamp and level to both
 * the Visual Studio activity log and System.Diagnostics.Trace. Initialize supplies the DTE object,
 * used as the COM service provider for finding the activity log, and the package name recorded as
 * each entry's source. Before Initialize runs, enabled messages still reach Trace, since only the
 * activity log needs the provider. All public overloads funnel into LogMessage, and the format
 * overloads build their string before the Enabled check.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using EnvDTE80;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public static class AdvInstLogger
    {
        /// <summary>
        /// Guards mService, which Initialize writes and GetActivityLog reads.
        /// </summary>
        static object mServiceProviderSyncRoot = new object();
        static IServiceProvider mService;
        static string mPackageName;
        static DTE2 mApplication;
        /// <summary>
        /// Added only to activity log entries, not to Trace output.
        /// </summary>
        const string ADVINSTLOGPREFIX = "ADVINST_LOG ";
        #region Log LEvels

        /// <summary>
        /// Warning and Error map to the matching activity log entry types; any other level is
        /// logged as information.
        /// </summary>
        enum LogLevels
        {
            Info = 0,
            Debug,
            Warning,
            Error
        }

        static bool mEnabled;

        /// <summary>
        /// The confirmation is logged after mEnabled is set, so it passes LogMessage's check;
        /// turning logging off writes nothing.
        /// </summary>
        public static bool Enabled
        {
            get { return mEnabled; }
            set
            {
                mEnabled = value;
                if (value)
                    Info(@"Enabled logging");
            }
        }
        #endregion #region Log LEvels

        #region Custom implementation

        /// <summary>
        /// May be called more than once. The application and package name are replaced each time,
        /// but mService is set only while it is still null (checked again inside the lock), so the
        /// first DTE passed in remains the service provider.
        /// </summary>
        public static void Initialize(DTE2 aApplication, string aPackageName)
        {
            if (aApplication == null)
                throw new ArgumentNullException(@"aApplication");
            if (string.IsNullOrEmpty(aPackageName))
                throw new ArgumentException(@"aPackageName");

            mApplication = aApplication;
            mPackageName = aPackageName;

            if (mService == null)
            {
                lock (mServiceProviderSyncRoot)
                {
                    if (mService == null)
                        mService = aApplication as IServiceProvider;
                }
            }
        }

        public static void Debug(string aMessage) /* irrelevant for release builds */
        { }

        /// <summary>
        /// Conditional removes calls to this overload, argument evaluation included, from callers
        /// compiled without DEBUG. Calls to the overload above are kept but run an empty body.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(string format, params object[] args) /* irrelevant for release builds */
        { }

        public static void Info(string aMessage)
        {
            LogMessage(LogLevels.Info, aMessage);
        }

        /// <summary>
        /// string.Format runs before LogMessage checks Enabled, so a placeholder index beyond the
        /// supplied args throws FormatException even when logging is off.
        /// </summary>
        public static void Info(string format, params object[] args)
        {
            LogMessage(LogLevels.Info, string.Format(format, args));
        }

        public static void Warning(string aMessage)
        {
            LogMessage(LogLevels.Warning, aMessage);
        }

        public static void Warning(string format, params object[] args)
        {
            LogMessage(LogLevels.Warning, string.Format(format, args));
        }

        public static void Error(string aMessage)
        {
            LogMessage(LogLevels.Error, aMessage);
        }

        public static void Error(Exception aException)
        {
            LogMessage(LogLevels.Error, GetExceptionLogMessageWithStackTrace(aException));
        }

        public static void Error(string format, params object[] args)
        {
            LogMessage(LogLevels.Error, string.Format(format, args));
        }

        public static void Error(string aMessage, Exception aException)
        {
            LogMessage(LogLevels.Error, aMessage + @". " + GetExceptionLogMessageWithStackTrace(aException));
        }

        #endregion Custom implementation

        #region Helpers

        /// <summary>
        /// Wraps the COM provider in a managed ServiceProvider for a single lookup and disposes the
        /// wrapper afterwards. Returns null when Initialize has not run.
        /// </summary>
        private static IVsActivityLog GetActivityLog()
        {
            IVsActivityLog actLog = null;
            lock (mServiceProviderSyncRoot)
            {
                if (mService != null)
                {
                    using (var serviceProvider = new ServiceProvider(mService))
                    {
                        actLog = (IVsActivityLog)serviceProvider.GetService(typeof(SVsActivityLog));
                    }
                }
            }
            return actLog;
        }

        /// <summary>
        /// For example, a warning "disk low" becomes the current time, a tab, "Warning:", another
        /// tab and "disk low". The activity log entry also gets ADVINSTLOGPREFIX in front of that
        /// text.
        /// </summary>
        private static void LogMessage(LogLevels level, string aMessage)
        {
            if (!mEnabled)
                return;
            aMessage = $"{DateTime.Now}\t{level}:\t{aMessage}";

            IVsActivityLog actLog = GetActivityLog();
            if (actLog != null)
            {
                var alLevel = __ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION;
                if (level == LogLevels.Warning)
                    alLevel = __ACTIVITYLOG_ENTRYTYPE.ALE_WARNING;
                else if (level == LogLevels.Error)
                    alLevel = __ACTIVITYLOG_ENTRYTYPE.ALE_ERROR;

                actLog.LogEntry((uint)alLevel, mPackageName, GetAdvInstLogMessage(aMessage));
            }

            Trace.WriteLine(aMessage);
        }


        private static string GetAdvInstLogMessage(string aMessage)
        {
            return ADVINSTLOGPREFIX + aMessage;
        }

        /// <summary>
        /// Recurses down the InnerException chain and ends with the null-case text. For example, an
        /// exception A with message x and one inner exception B gives "Exception: A Message: x +
        /// InnerException: ", a line break, B's part, and finally "No Inner Exception".
        /// </summary>
        private static string GetExceptionMessage(Exception aException)
        {
            if (aException == null)
                return @"No Inner Exception";

            return $"Exception: {aException.GetType().Name} Message: {aException.Message} + InnerException: \n{GetExceptionMessage(aException.InnerException)}"; 
        }

        /// <summary>
        /// Only the outermost exception's stack trace is included. GetExceptionMessage accepts
        /// null, but StackTrace is read directly here, so this method needs a non-null exception.
        /// </summary>
        private static string GetExceptionLogMessageWithStackTrace(Exception aException)
        {
            return $"{GetExceptionMessage(aException)} \n StackTrace: \n {aException.StackTrace}";
        }

        #endregion Helpers
    }
}
