/*
 * Hooks solution opening at two points. Before a solution opens, it registers an
 * AdvInstSolutionLoadManager as the active load manager, so that manager is consulted as the
 * solution's projects open. After the solution opens, it runs the setup-project importer over the
 * solution. The background and batch load events are not handled and report E_NOTIMPL.
 */
using Selbedex.AdvInstVSIntegration.ExtUtils;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using IServiceProvider = System.IServiceProvider;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    /// <summary>
    /// This object receives solution loading events from VS environment
    /// </summary>
    internal class AdvInstSolutionLoadListener :  SolutionListener, IVsSolutionLoadEvents
    {
		#region fields
        /// <summary>
        /// Created once in the constructor and handed to the solution again for every solution that
        /// is opened.
        /// </summary>
        private IVsSolutionLoadManager mSolutionLoadManager;
        #endregion

		#region ctor
        public AdvInstSolutionLoadListener(IServiceProvider aServiceProvider) : base(aServiceProvider)
        {
            mSolutionLoadManager = new AdvInstSolutionLoadManager(ServiceProvider);
        }
		#endregion

        #region IVsSolutionLoadEvents Members

        int IVsSolutionLoadEvents.OnAfterBackgroundSolutionLoadComplete()
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsSolutionLoadEvents.OnAfterLoadProjectBatch(bool fIsBackgroundIdleBatch)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsSolutionLoadEvents.OnBeforeBackgroundSolutionLoadBegins()
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsSolutionLoadEvents.OnBeforeLoadProjectBatch(bool fIsBackgroundIdleBatch)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsSolutionLoadEvents.OnBeforeOpenSolution(string pszSolutionFilename)
        {
            IVsSolution sln = ServiceProvider.GetService(typeof (SVsSolution)) as IVsSolution;
            // This is set before the solution opens, so the load manager is already in place when
            // the projects of the new solution start loading.
            sln.SetProperty((int)__VSPROPID4.VSPROPID_ActiveSolutionLoadManager, mSolutionLoadManager);
            return VSConstants.S_OK;
        }

        int IVsSolutionLoadEvents.OnQueryBackgroundLoadProjectBatch(out bool pfShouldDelayLoadToNextIdle)
        {
            // The out parameter must be assigned even though the event reports E_NOTIMPL.
            pfShouldDelayLoadToNextIdle = false;
            return VSConstants.E_NOTIMPL;
        }

        #endregion

        public override int OnAfterOpenSolution(Object pUnkReserved, int fNewSolution)
        {
            AdvInstVdprojImporter vdprojImporter = new AdvInstVdprojImporter(ServiceProvider);

            // A failing import code becomes an exception here instead of being returned to the
            // shell.
            ErrorHandler.ThrowOnFailure(vdprojImporter.Import());

            return VSConstants.S_OK;
        }
    }
}
