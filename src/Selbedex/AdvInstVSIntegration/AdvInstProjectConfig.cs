/*
 * Debugs a UWP package for one project configuration. It checks the settings, registers the appx
 * if it is not yet registered, launches the chosen app, and attaches the Visual Studio debugger to
 * the process ID it returns. UwpPackage is set from outside; the app ID and architecture are read
 * from configuration properties on each use. A debugger events listener gets this object as its
 * resource cleaner, and Cleanup removes the appx. Dispose disposes the listener, while
 * ReleaseAdvinstData releases the package's COM wrapper.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Advinst.Interop;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using Selbedex.AdvInstVSIntegration.ExtUtils.Uwp;
using Selbedex.AdvInstVSIntegration.ExtUtils;

namespace Selbedex.AdvInstVSIntegration
{
    public class AdvInstProjectConfig : ProjectConfig, IAdvInstDebugResourceCleaner, IDisposable
    {
        private AdvInstDebuggerEventsListener mDebuggerEvents;

        public IUwpPackage UwpPackage { get; set; }
        /// <summary>
        /// Read on each access, so it follows the current DebugArchitecture property rather than a
        /// cached value.
        /// </summary>
        public string Architecture { get { return GetConfigurationProperty(AdvInstDebugPropertyPageTag.DebugArchitecture.ToString(), false); } }

        public AdvInstProjectConfig(ProjectNode project, string configuration) : base(project, configuration)
        {
            // The "as" cast yields null if the debugger service does not implement IVsDebugger.
            mDebuggerEvents = new AdvInstDebuggerEventsListener(
                ProjectMgr.Site.GetService(typeof(IVsDebugger)) as IVsDebugger,
                this);
        }

        /// <summary>
        /// Releases the runtime callable wrapper only for a COM object; the property itself is not
        /// cleared.
        /// </summary>
        public void ReleaseAdvinstData()
        {
            if (UwpPackage != null && Marshal.IsComObject(UwpPackage))
            {
                Marshal.ReleaseComObject(UwpPackage);
            }
        }

        /// <summary>
        /// Always returns true, and does nothing when there is no package.
        /// </summary>
        public bool Cleanup()
        {
            if (UwpPackage != null)
            {
                UwpLauncher.RemoveAppx(UwpPackage);
            }
            return true;
        }

        /// <summary>
        /// Each refusal returns S_FALSE, but a missing manifest throws FileNotFoundException
        /// instead. Registration errors are shown to the user rather than thrown.
        /// </summary>
        public override int DebugLaunch(uint grfLaunch)
        {
            if (!VerifyLaunchDebug()) return VSConstants.S_FALSE;
            // Matches the stored ID with ==, which is exact and case-sensitive.
            IUwpApplication selectedApp = UwpPackage.Applications.FirstOrDefault(a => a.Id == GetConfigurationProperty(AdvInstDebugPropertyPageTag.DebugAppId.ToString(), false));
            if (selectedApp == null) return VSConstants.S_FALSE;
            string manifestPath = UwpPackage.GetAppxManifest(Architecture);
            if (!File.Exists(manifestPath)) throw new FileNotFoundException("Package registration failed. Cannot find AppxManifest.xml", manifestPath);

            uint pid;
            try
            {
                // register Appx only if necessary 
                if (!UwpLauncher.IsAppxRegistered(UwpPackage))
                {
                    UwpLauncher.RegisterAppx(UwpPackage, Architecture);
                }
            }
            catch (Exception e)
            {
                UiNotificationHelper.ShowError(ProjectMgr.Site, e.Message, null);
                return VSConstants.S_FALSE;
            }

            if (!UwpLauncher.LaunchApp(UwpPackage, selectedApp, out pid)) return VSConstants.S_FALSE;
            int result = LaunchDebugger(pid);
            // On failure the shell's error text is logged, and the debugger's result is still
            // returned unchanged.
            if (result != VSConstants.S_OK)
            {
                string errMsg;
                IVsUIShell uiShell = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsUIShell)) as IVsUIShell;
                uiShell.GetErrorInfo(out errMsg);
                AdvInstLogger.Error(errMsg);
            }
            return result;
        }

        /// <summary>
        /// Always reports that a launch is possible; the real checks wait for DebugLaunch.
        /// </summary>
        public override int QueryDebugLaunch(uint grfLaunch, out int pfCanLaunch)
        {
           pfCanLaunch = 1;
           return VSConstants.S_OK;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool aDispose)
        {
            if (mDebuggerEvents != null)
            {
                mDebuggerEvents.Dispose();
            }
        }

        /// <summary>
        /// Attaches to an already running process using the managed-and-native engine. The engine
        /// GUID goes in CoTask memory and the structure in HGlobal memory. Both are freed in the
        /// finally block, whatever the launch returns or throws.
        /// </summary>
        private int LaunchDebugger(uint aProcessId)
        {
                VsDebugTargetInfo2 debugTargetInfo = new VsDebugTargetInfo2();
                debugTargetInfo.cbSize = (uint)Marshal.SizeOf(debugTargetInfo);
                debugTargetInfo.dwProcessId = aProcessId;
                debugTargetInfo.bstrExe = string.Empty;
                debugTargetInfo.fSendToOutputWindow = true;
                debugTargetInfo.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_AlreadyRunning;
                // 0x00000020 The process that will be debugged is already running. Launch the debug engines and attach them to the process.
                // 0x00000008 IDebugPort2::LaunchSuspended should report events in the same manner as regular (ie, it should not suspend on entry points where it would not suspend on a launch)  
                debugTargetInfo.LaunchFlags = 0x00000020 | 0x00000008;
                debugTargetInfo.guidLaunchDebugEngine = Guid.Empty;

                Guid guidManagedDebugger = VSConstants.DebugEnginesGuids.ManagedAndNative_guid;
                IntPtr guidsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(guidManagedDebugger));
                Marshal.StructureToPtr(guidManagedDebugger, guidsPtr, false);
                debugTargetInfo.pDebugEngines = guidsPtr;
                // The count of 1 matches the single GUID copied into guidsPtr.
                debugTargetInfo.dwDebugEngineCount = 1;

                IntPtr pdebugTargetInfo = Marshal.AllocHGlobal(Marshal.SizeOf(debugTargetInfo));
                Marshal.StructureToPtr(debugTargetInfo, pdebugTargetInfo, false);
                try
                {
                     IVsDebugger2 vsDebugger2 = ProjectMgr.Site.GetService(typeof(IVsDebugger)) as IVsDebugger2;
                     return vsDebugger2.LaunchDebugTargets2(1, pdebugTargetInfo);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(guidsPtr);
                    // The strings the structure was marshalled with are freed with it.
                    Marshal.DestroyStructure(pdebugTargetInfo, typeof(VsDebugTargetInfo2));
                    Marshal.FreeHGlobal(pdebugTargetInfo);
                }
        }

        /// <summary>
        /// Shows an info message and returns false when there is no UwpPackage or the DebugAppId
        /// property is empty.
        /// </summary>
        private bool VerifyLaunchDebug()
        {
            if (this.UwpPackage == null)
            {
                UiNotificationHelper.ShowInfo(ProjectMgr.Site, "Debug is supported only for UWP builds.", null);
                return false;
            }
            if (string.IsNullOrEmpty(GetConfigurationProperty("DebugAppId", false)))
            {
                UiNotificationHelper.ShowInfo(ProjectMgr.Site, "No application was specified for Debug. You can select it from Project Properties -> Debug", null);
                return false;
            }
            return true;
        }
    }
}
