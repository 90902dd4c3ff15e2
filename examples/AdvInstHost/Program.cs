// Plays Visual Studio's part for the extension, which Visual Studio loads: the stand-in installer
// tool (stubs/AdvinstExe) is set up as installed, the package is made, and an installer project is
// created from the extension's template or opened through the package's project factory. It prints
// what the project's own objects hold.
using System;
using System.IO;

namespace AdvInstHost
{
    static class Program
    {
        static int Main(string[] aArgs)
        {
            bool create = aArgs.Length == 3 && aArgs[0] == "new";
            if (!create && !(aArgs.Length == 2 && aArgs[0] == "open" && File.Exists(aArgs[1])))
            {
                Console.Error.WriteLine("usage: AdvInstHost new <folder> <name>   creates an installer project in <folder>");
                Console.Error.WriteLine("       AdvInstHost open <file.aiproj>   opens an installer project");
                return 2;
            }
            using (new InstalledTool())
            {
                var host = new VisualStudio();
                var node = create ? host.Create(Path.GetFullPath(aArgs[1]), aArgs[2]) : host.Open(Path.GetFullPath(aArgs[1]));
                Console.WriteLine("project: " + node.Url);
                Console.WriteLine("tool state: " + node.AdvinstCurrentState);
                foreach (var aip in node.AdvInstFileNodes)
                {
                    Console.WriteLine(".aip: " + aip.Url);
                    if (aip.AdvinstProject != null)
                        foreach (var build in aip.AdvinstProject.ProjectObject.Builds)
                            Console.WriteLine("  build: " + build.Name + " (type " + build.Type + ")");
                    foreach (var reference in aip.GetReferencedProjects())
                        Console.WriteLine("  reference: " + reference.Caption);
                }
                Console.WriteLine("configurations: " + string.Join(", ", VisualStudio.ConfigurationNames(node)));
            }
            return 0;
        }
    }
}
