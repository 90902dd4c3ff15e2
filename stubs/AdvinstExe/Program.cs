// A plain stand-in for the installer tool's executable, written from the callers: the extension
// starts it as "advinst.exe /RegServer" (ComServerLauncher) and as "advinst.exe "<aip>" -view <page>"
// (AiUtils.EditInAI). It prints what it was asked and exits 0.
using System;
using System.Linq;

namespace Advinst.Exe
{
    static class Program
    {
        static int Main(string[] aArgs)
        {
            Console.WriteLine("advinst stand-in: " + string.Join(" ", aArgs.Select(a => "\"" + a + "\"")));
            return 0;
        }
    }
}
