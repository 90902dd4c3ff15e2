// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the project object and the items it lists.
namespace Advinst.Interop
{
    public interface IAdvinstBuild
    {
        string Id { get; }
        string Name { get; }
        int Type { get; }
    }

    /// <summary>
    /// A member of the package's folder tree: a file, a shortcut, an ini file...
    /// ProjectPath is its path inside the package, its folders separated by '\' (APPDIR\bin\a.dll).
    /// </summary>
    public interface IAdvinstDirMember
    {
        string Id { get; }
        string Name { get; }
        string SourcePath { get; }
        string ProjectPath { get; }
        bool IsIncludedInBuild(IAdvinstBuild aBuild);
    }

    /// <summary>
    /// A file installed from SourcePath (IAdvinstProject.Files, TempFiles, project outputs).
    /// </summary>
    public interface IAdvinstFile : IAdvinstDirMember
    {
    }

    /// <summary>
    /// A shortcut; its SourcePath is the ProjectPath of the member it points to.
    /// </summary>
    public interface IAdvinstShortcut : IAdvinstDirMember
    {
    }

    /// <summary>
    /// A file added from an output group of a VS project.
    /// </summary>
    public interface IAdvinstVsProjectOutput
    {
        IAdvinstFile File { get; }
        string ProjectId { get; }
        string ProjectName { get; }
        string OutputGroup { get; }
    }

    public interface IAdvinstDialogsSequence
    {
        string Name { get; }
        string[] Dialogs { get; }
    }

    public interface IAdvinstProject
    {
        IAdvinstBuild[] Builds { get; }
        AdvinstProjectLicenseType Type { get; set; }
        bool IsMsiPackage { get; }
        string IconPath { get; set; }
        IAdvinstShortcut[] Shortcuts { get; }
        IAdvinstVsProjectOutput[] VsProjectOutputs { get; }
        IAdvinstDialogsSequence[] DialogsSequences { get; }
        IAdvinstFile[] Files { get; }
        IAdvinstFile[] TempFiles { get; }
        IAdvinstDirMember[] IniFiles { get; }
        IAdvinstDirMember[] XmlFiles { get; }
        IAdvinstDirMember[] LibraryFiles { get; }
        IAdvinstDirMember[] TextUpdateFiles { get; }
        IAdvinstDirMember[] RemoveFiles { get; }

        void LoadFromFile(string aFile);
        void SaveAs(string aFile);
        void ImportFromFile(string aFile);
        void ImportUwpAppx(string aPackagePath, string aResourcesFolder);
        void SyncProjectOutputs(IVsProject aProject, string aUwpAppExe);
        IAdvinstBuild AddBuild(string aName, int aType);
        void DeleteBuild(IAdvinstBuild aBuild);
        IAdvinstVsProjectOutput[] AddVsOutputGroup(string aProjectId, string aProjectName, IVsOutputGroup aGroup);
        void RemoveVsOutputGroup(string aProjectId, string aGroupName);
        string GetProperty(string aName);
        void SetProperty(string aName, string aValue);
        IUwpPackage GetBuildUwpPackage(IAdvinstBuild aBuild);
        string[] GetOsLaunchConditions(IAdvinstBuild aBuild);
        string[] GetSoftwareLaunchConditions(IAdvinstBuild aBuild);
        string GetAppDir(IAdvinstBuild aBuild);
        string GetShortcutdir(IAdvinstBuild aBuild);
    }

    public interface IAdvinstProject2 : IAdvinstProject
    {
        void ImportWix(string[] aWixFiles);
    }
}
