using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    /// <summary>
    /// Contract of the project-import service: it creates a new installer project from a source
    /// project and answers, while the new project's file is created, what is being imported.
    /// </summary>
    public interface IAdvInstImporter
    {
        int ImportProject(IVsHierarchy aProject, bool aNewAdvinstProject, string aNewProjLanguage, string aNewProjectLicense, bool aIsWix);

        int ImportProjectFile(string aProjectFilePath, string aProjectName, Guid aImportedProjGuid,
            bool aNewAdvinstProject, string aNewProjLanguage, string aNewProjectLicense, bool aIsWix);

        bool IsCreateNewAdvInstProj();

        bool IsWix();

        string GetCurrentFile();

        string GetNewProjLanguage();

        string GetNewProjLicense();
    }

    /// <summary>
    /// Service identity under which the package offers the importer.
    /// </summary>
    [Guid("2a7f0c39-5d0e-4b8e-9a51-6c3d1e0f7b24")]
    [ComVisible(true)]
    public interface SAdvInstImporter
    {
    }
}
