// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Build.Framework;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using IServiceProvider = System.IServiceProvider;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// The OLE service provider of a node (its item context): services are made by their callback
    /// on first request.
    /// </summary>
    public class OleServiceProvider : IOleServiceProvider, IDisposable
    {
        public delegate object ServiceCreatorCallback(Type serviceType);

        private class Service
        {
            public Type Type;
            public ServiceCreatorCallback Callback;
            public bool ShouldDispose;
            public object Instance;
        }

        private readonly Dictionary<Guid, Service> mServices = new Dictionary<Guid, Service>();

        public void AddService(Type aServiceType, ServiceCreatorCallback aCallback, bool aShouldDisposeServiceInstance)
        {
            mServices[aServiceType.GUID] = new Service { Type = aServiceType, Callback = aCallback, ShouldDispose = aShouldDisposeServiceInstance };
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            Service service;
            if (!mServices.TryGetValue(guidService, out service))
                return VSConstants.E_NOINTERFACE;
            if (service.Instance == null)
                service.Instance = service.Callback(service.Type);
            if (service.Instance == null)
                return VSConstants.E_NOINTERFACE;
            IntPtr unknown = Marshal.GetIUnknownForObject(service.Instance);
            try
            {
                return Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        public void Dispose()
        {
            foreach (Service service in mServices.Values.Where(s => s.ShouldDispose))
                (service.Instance as IDisposable)?.Dispose();
            mServices.Clear();
        }
    }

    /// <summary>
    /// The event sinks Visual Studio advised, by cookie.
    /// </summary>
    internal class EventSinks<T>
    {
        private readonly Dictionary<uint, T> mSinks = new Dictionary<uint, T>();
        private uint mLastCookie;

        public int Advise(T aSink, out uint aCookie)
        {
            aCookie = ++mLastCookie;
            mSinks[aCookie] = aSink;
            return VSConstants.S_OK;
        }

        public int Unadvise(uint aCookie)
        {
            mSinks.Remove(aCookie);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Calls every sink; a sink may unadvise meanwhile.
        /// </summary>
        public void ForEach(Action<T> aAction)
        {
            mSinks.Values.ToList().ForEach(aAction);
        }
    }

    /// <summary>
    /// The services of an OLE site, as ProjectNode.Site offers them.
    /// </summary>
    internal sealed class SiteServiceProvider : IServiceProvider
    {
        private readonly IOleServiceProvider mSite;

        public SiteServiceProvider(IOleServiceProvider aSite)
        {
            mSite = aSite;
        }

        public object GetService(Type aServiceType)
        {
            if (aServiceType == typeof(IOleServiceProvider))
                return mSite;
            Guid service = aServiceType.GUID;
            Guid unknown = VSConstants.IID_IUnknown;
            IntPtr pointer;
            if (mSite.QueryService(ref service, ref unknown, out pointer) != VSConstants.S_OK || pointer == IntPtr.Zero)
                return null;
            try
            {
                return Marshal.GetObjectForIUnknown(pointer);
            }
            finally
            {
                Marshal.Release(pointer);
            }
        }
    }

    /// <summary>
    /// Keeps Visual Studio from reporting changes to a document that the code itself is writing.
    /// </summary>
    internal class SuspendFileChanges
    {
        private readonly IServiceProvider mSite;
        private readonly string mDocument;
        private IVsDocDataFileChangeControl mFileChangeControl;
        private bool mSuspended;

        public SuspendFileChanges(IServiceProvider aSite, string aDocument)
        {
            mSite = aSite;
            mDocument = aDocument;
        }

        public void Suspend()
        {
            if (mSuspended)
                return;
            var documentTable = mSite.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
            IVsHierarchy hierarchy;
            uint itemId, cookie;
            IntPtr docData = IntPtr.Zero;
            if (documentTable != null && documentTable.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, mDocument, out hierarchy, out itemId, out docData, out cookie) == VSConstants.S_OK
                && docData != IntPtr.Zero)
            {
                mFileChangeControl = Marshal.GetObjectForIUnknown(docData) as IVsDocDataFileChangeControl;
                Marshal.Release(docData);
                if (mFileChangeControl != null)
                    ErrorHandler.ThrowOnFailure(mFileChangeControl.IgnoreFileChanges(1));
            }
            var fileChange = mSite.GetService(typeof(SVsFileChangeEx)) as IVsFileChangeEx;
            if (fileChange != null)
                ErrorHandler.ThrowOnFailure(fileChange.IgnoreFile(0, mDocument, 1));
            mSuspended = true;
        }

        public void Resume()
        {
            if (!mSuspended)
                return;
            var fileChange = mSite.GetService(typeof(SVsFileChangeEx)) as IVsFileChangeEx;
            if (fileChange != null)
            {
                fileChange.SyncFile(mDocument);
                ErrorHandler.ThrowOnFailure(fileChange.IgnoreFile(0, mDocument, 0));
            }
            if (mFileChangeControl != null)
                ErrorHandler.ThrowOnFailure(mFileChangeControl.IgnoreFileChanges(0));
            mFileChangeControl = null;
            mSuspended = false;
        }
    }

    /// <summary>
    /// An MSBuild logger that writes the build to an output pane and its errors and warnings to the
    /// task list.
    /// </summary>
    internal class IDEBuildLogger : ILogger
    {
        private readonly IVsOutputWindowPane mOutput;
        private readonly TaskProvider mTaskProvider;
        private readonly IVsHierarchy mHierarchy;

        public IDEBuildLogger(IVsOutputWindowPane aOutput, TaskProvider aTaskProvider, IVsHierarchy aHierarchy)
        {
            mOutput = aOutput;
            mTaskProvider = aTaskProvider;
            mHierarchy = aHierarchy;
            Verbosity = LoggerVerbosity.Minimal;
            ErrorString = "error";
            WarningString = "warning";
        }

        /// <summary>
        /// The registry root of Visual Studio (under HKCU), whose General\MSBuildLoggerVerbosity the
        /// logger follows when set.
        /// </summary>
        internal string BuildVerbosityRegistryRoot { get; set; }

        public string ErrorString { get; set; }

        public string WarningString { get; set; }

        public LoggerVerbosity Verbosity { get; set; }

        public string Parameters { get; set; }

        public void Initialize(IEventSource aEventSource)
        {
            if (BuildVerbosityRegistryRoot != null)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(BuildVerbosityRegistryRoot + "\\General"))
                {
                    object verbosity = key == null ? null : key.GetValue("MSBuildLoggerVerbosity");
                    if (verbosity is int)
                        Verbosity = (LoggerVerbosity)(int)verbosity;
                }
            }
            if (mTaskProvider != null)
                mTaskProvider.Tasks.Clear();
            aEventSource.MessageRaised += (s, e) =>
            {
                if (Verbosity >= (LoggerVerbosity)((int)LoggerVerbosity.Minimal + (int)e.Importance))
                    Write(e.Message);
            };
            aEventSource.WarningRaised += (s, e) => Report(e.File, e.LineNumber, e.ColumnNumber, WarningString, e.Code, e.Message, TaskErrorCategory.Warning);
            aEventSource.ErrorRaised += (s, e) => Report(e.File, e.LineNumber, e.ColumnNumber, ErrorString, e.Code, e.Message, TaskErrorCategory.Error);
            aEventSource.BuildFinished += (s, e) => Write(e.Message);
        }

        public void Shutdown()
        {
        }

        private void Write(string aText)
        {
            if (mOutput != null && aText != null)
                mOutput.OutputStringThreadSafe(aText + Environment.NewLine);
        }

        private void Report(string aFile, int aLine, int aColumn, string aKind, string aCode, string aMessage, TaskErrorCategory aCategory)
        {
            Write(string.Format("{0}({1},{2}): {3} {4}: {5}", aFile, aLine, aColumn, aKind, aCode, aMessage));
            if (mTaskProvider == null)
                return;
            mTaskProvider.Tasks.Add(new ErrorTask
            {
                Document = aFile,
                Line = Math.Max(aLine - 1, 0),
                Column = Math.Max(aColumn - 1, 0),
                Text = aMessage,
                ErrorCategory = aCategory,
                HierarchyItem = mHierarchy
            });
        }
    }
}
