/*
 * Acts as the solution's load manager. Before the shell opens a project whose type is the Advanced
 * Installer project factory, it upgrades that project file. Other project types pass through
 * untouched.
 */
using System;

using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    class AdvInstSolutionLoadManager : IVsSolutionLoadManager
    {
        System.IServiceProvider mServiceProvider;
        public AdvInstSolutionLoadManager(System.IServiceProvider aServiceProvider)
        {
            mServiceProvider = aServiceProvider;
        }

        #region IVsSolutionLoadManager Members

        public int OnDisconnect()
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeOpenProject(ref Guid guidProjectID, ref Guid guidProjectType, string pszFileName, IVsSolutionLoadManagerSupport pSLMgrSupport)
        {
            // No load priority is set through pSLMgrSupport, and S_OK is returned for every
            // project type.
            if (guidProjectType == GuidList.GuidAdvInstProjectFactory)
            {
                AdvInstProjectUpgrade upgrade = new AdvInstProjectUpgrade(pszFileName, mServiceProvider);
                upgrade.UpgradeProject();
            }
            return VSConstants.S_OK;
        }

        #endregion
    }
}
