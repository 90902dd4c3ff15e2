// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the package of a UWP (AppX/MSIX) build.
namespace Advinst.Interop
{
    public interface IUwpApplication
    {
        string Id { get; }
        string ExecutableFile { get; }
    }

    public interface IUwpPlatform
    {
        string Name { get; }
        bool Enabled { get; set; }
        string MinVersion { get; set; }
        string MaxVersion { get; set; }
    }

    public interface IUwpPackage
    {
        string Id { get; }
        string FamilyName { get; set; }
        string FullName { get; set; }
        IUwpApplication[] Applications { get; }
        string[] Architectures { get; }
        IUwpPlatform DesktopPlatform { get; set; }
        IUwpPlatform ServerPlatform { get; set; }
        string GetIntermediateFolder(string aArchitecture);
    }
}
