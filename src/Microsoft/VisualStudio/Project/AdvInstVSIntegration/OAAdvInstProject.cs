using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Project.Automation;
using Selbedex.AdvInstVSIntegration;
using Selbedex.AdvInstVSIntegration.VsIntegration;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    /// <summary>
    /// Automation object (EnvDTE.Project) of an installer project.
    /// </summary>
    [ComVisible(true)]
    public class OAAdvInstProject : OAProject
    {
        public OAAdvInstProject(AdvInstProjectNode aProject)
            : base(aProject)
        {
        }
    }

    /// <summary>
    /// Automation object (EnvDTE.ProjectItem) of the installer project's .aip file.
    /// </summary>
    [ComVisible(true)]
    public class OAAdvInstProjectFileItem : OAFileItem
    {
        public OAAdvInstProjectFileItem(OAProject aProject, AdvInstProjectFileNode aNode)
            : base(aProject, aNode)
        {
        }
    }
}
