using Advinst.Interop;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders.File
{
    /// <summary>
    /// A row of the Files and Folders list: a member of the installer project and the place it
    /// takes in the package (ProjectPath, e.g. "APPDIR\bin\app.exe"). The list groups the rows by
    /// Category and OutputGroupDisplay and sorts them by Name.
    /// </summary>
    public abstract class DirectoryMember
    {
        protected DirectoryMember(IAdvinstDirMember aMember, string aCategory)
        {
            Id = aMember.Id;
            Name = aMember.Name;
            SourcePath = aMember.SourcePath;
            ProjectPath = aMember.ProjectPath;
            Category = aCategory;
            OutputGroupDisplay = string.Empty;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public string SourcePath { get; private set; }

        public string ProjectPath { get; private set; }

        public string Category { get; private set; }

        public string OutputGroupDisplay { get; protected set; }
    }

    /// <summary>
    /// A plain file, or a temporary file, of the package.
    /// </summary>
    public class RegularFile : DirectoryMember
    {
        public RegularFile(IAdvinstDirMember aFile) : base(aFile, "Files") { }
    }

    /// <summary>
    /// A shortcut; its SourcePath is the ProjectPath of the file it points to.
    /// </summary>
    public class ShortcutFile : DirectoryMember
    {
        public ShortcutFile(IAdvinstShortcut aShortcut) : base(aShortcut, "Shortcuts") { }
    }

    public class IniFile : DirectoryMember
    {
        public IniFile(IAdvinstDirMember aFile) : base(aFile, "INI Files") { }
    }

    public class XmlFile : DirectoryMember
    {
        public XmlFile(IAdvinstDirMember aFile) : base(aFile, "XML Files") { }
    }

    public class LibraryFile : DirectoryMember
    {
        public LibraryFile(IAdvinstDirMember aFile) : base(aFile, "Libraries") { }
    }

    public class TextUpdateFile : DirectoryMember
    {
        public TextUpdateFile(IAdvinstDirMember aFile) : base(aFile, "Text Updates") { }
    }

    public class RemoveFile : DirectoryMember
    {
        public RemoveFile(IAdvinstDirMember aFile) : base(aFile, "Removed Files") { }
    }
}
