using System;
using System.IO;
using Microsoft.Win32;
using Selbedex.AdvInstVSIntegration.ExtUtils;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// Registers the stand-in executable as the installed tool, as a user-chosen path (the
    /// extension's options key), and removes the registration again.
    /// </summary>
    sealed class InstalledTool : IDisposable
    {
        public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AdvInstConsts.AIAppExe);

        public InstalledTool()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(AdvInstConsts.ExtensionVsPathRegistry))
                key.SetValue(AdvInstConsts.ExtensionAdvinstPathValue, Exe);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AdvInstConsts.ExtensionVsPathRegistry, false);
        }
    }
}
