/*
 * Registers with the Visual Studio debugger on construction and calls the supplied cleaner every
 * time the debugger switches back to design mode, which is when a debug session ends. Dispose
 * unregisters using the cookie from registration.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System;

namespace Selbedex.AdvInstVSIntegration
{
    internal class AdvInstDebuggerEventsListener : IVsDebuggerEvents, IDisposable
    {
        private IVsDebugger mDebugger;
        private uint mCookie;

        private IAdvInstDebugResourceCleaner mCleanup;
        public AdvInstDebuggerEventsListener(IVsDebugger aDebugger, IAdvInstDebugResourceCleaner aResCleaner)
        {
            mDebugger = aDebugger;

            // The cookie returned here is the only handle Dispose needs to unregister.
            mDebugger.AdviseDebuggerEvents(this, out mCookie);
            mCleanup = aResCleaner;
        }

        public int OnModeChange(DBGMODE dbgmodeNew)
        {
            if (dbgmodeNew == DBGMODE.DBGMODE_Design)
            {
                //cleanup
                mCleanup.Cleanup();
            }
            return VSConstants.S_OK;
        }
        public void Dispose()
        {
            // A zero cookie marks that unregistration already happened, so repeated Dispose calls
            // do nothing.
            if (mCookie != 0 && mDebugger != null)
            {
                mDebugger.UnadviseDebuggerEvents(mCookie);
                mCookie = 0;
            }
        }
    }
}
