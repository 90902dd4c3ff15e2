/*
 * Listens to solution build-update events on the given installer project's site, overriding only
 * the two active-configuration notifications.
 */
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using System.Diagnostics.CodeAnalysis;

namespace Selbedex.AdvInstVSIntegration
{
    internal class AdvinstUpdateSolutionEventsListener : UpdateSolutionEventsListener
    {
        private AdvInstProjectNode mAdvinstProjectNode;

        public AdvinstUpdateSolutionEventsListener(AdvInstProjectNode aProject) : base(aProject.ProjectMgr.Site)
        {
            mAdvinstProjectNode = aProject;
        }

        public override int OnBeforeActiveSolutionCfgChange(IVsCfg pOldActiveSlnCfg, IVsCfg pNewActiveSlnCfg)
        {
            // Reports not implemented before the change, while the after-change notification just
            // acknowledges with S_OK.
            return VSConstants.E_NOTIMPL;
        }

        public override int OnAfterActiveSolutionCfgChange(IVsCfg pOldActiveSlnCfg, IVsCfg pNewActiveSlnCfg)
        {
            return VSConstants.S_OK;
        }

    }
}
