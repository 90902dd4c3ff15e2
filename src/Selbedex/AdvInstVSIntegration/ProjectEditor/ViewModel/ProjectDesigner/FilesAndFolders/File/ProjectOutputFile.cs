using Advinst.Interop;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders.File
{
    /// <summary>
    /// A file that an output group of a Visual Studio project puts in the package. Its Id is the
    /// Id of the file, so the same file is not listed again as a plain file.
    /// </summary>
    public class ProjectOutputFile : DirectoryMember
    {
        public ProjectOutputFile(IAdvinstVsProjectOutput aOutput)
            : base(aOutput.File, "Project Outputs")
        {
            ProjectId = aOutput.ProjectId;
            OutputGroup = aOutput.OutputGroup;

            string display;
            OutputGroupDisplay = FilesAndFoldersViewModel.kOutputGroupsDisplay.TryGetValue(OutputGroup, out display) ? display : OutputGroup;
        }

        /// <summary>
        /// The braced GUID of the Visual Studio project.
        /// </summary>
        public string ProjectId { get; private set; }

        /// <summary>
        /// The output group's name (PrimaryOutput, References, ...).
        /// </summary>
        public string OutputGroup { get; private set; }
    }
}
