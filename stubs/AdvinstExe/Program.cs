// A plain stand-in for the installer tool's executable, written from the callers: the extension
// starts it as "advinst.exe /RegServer" (ComServerLauncher) and as "advinst.exe "<aip>" -view <page>"
// (AiUtils.EditInAI), and the tool's MSBuild targets (stubs/AdvinstTargets) start it as
// "advinst.exe /build "<aip>"". It prints what it was asked, adds it as a line to advinst.log beside
// itself, and exits 0.
using System;
using System.IO;
using System.Linq;

namespace Advinst.Exe
{
    static class Program
    {
        static int Main(string[] aArgs)
        {
            var asked = string.Join(" ", aArgs.Select(a => "\"" + a + "\""));
            Console.WriteLine("advinst stand-in: " + asked);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "advinst.log"), asked + Environment.NewLine);
            return 0;
        }
    }
}
