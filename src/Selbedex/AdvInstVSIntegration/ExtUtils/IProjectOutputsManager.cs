using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    /// <summary>
    /// Detects the outputs of solution projects and reports output changes of the referenced
    /// ones.
    /// </summary>
    public interface IProjectOutputsManager
    {
        event AdvInstProjectOutputsManager.ProjectOutputChangedDelegate ProjectOutputChanged;

        IServiceProvider ServiceProvider { get; }

        IEnumerable<AdvinstProjectReferenceNode> ReferencedProjects { get; }

        void NotifyProjectChanged(object sender, ProjectOutputChangeEventArgs e);

        List<string> GetSupportedOutputGroups(EnvDTE.Project aProject);

        IEnumerable<Advinst.Interop.IVsProject> GetSolutionProjectsOutputs();

        IEnumerable<Advinst.Interop.IVsProject> GetDteProjectsOutputs(IEnumerable<EnvDTE.Project> aProjects);

        IEnumerable<Advinst.Interop.IVsProject> GetReferencedProjectsOutputs();
    }

    /// <summary>
    /// The side of the .aip node that knows the project references.
    /// </summary>
    public interface IAiReferencedOutputsProvider
    {
        IEnumerable<AdvinstProjectReferenceNode> GetReferencedProjects();

        AdvinstReferenceContainerNode ReferenceContainer { get; }

        IVsHierarchy Hierarchy { get; }
    }
}
