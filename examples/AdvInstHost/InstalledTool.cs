using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Selbedex.AdvInstVSIntegration.ExtUtils;

namespace AdvInstHost
{
    /// <summary>
    /// What the installer tool's setup leaves on a machine: the stand-in executable (stubs/AdvinstExe)
    /// under a root folder registered as the installed version, and Windows' own uninstall key, which
    /// every Windows machine has and Mono's registry lacks; the tool's MSBuild targets (stubs/AdvinstTargets)
    /// in the root folder, which the environment points projects at, as a setting for this machine.
    /// With aInstalled false, only Windows' key. Dispose removes what it made.
    /// </summary>
    public sealed class InstalledTool : IDisposable
    {
        public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AdvInstConsts.AIAppExe);

        private const string kTargets = "AdvInstExtTasks.Targets";

        // The variable (a property to MSBuild) whose folder the project's override import reads.
        private static readonly string kTargetsVariable = AdvInstConsts.ProjectName.Replace(" ", "") + "MSBuildTargets";

        // The key the install watcher reads on a 64-bit system, spelled as it spells it.
        private const string kUninstallKey = @"SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        // The code composes the executable's path with "bin\x86\": a folder of that name here, and
        // the same with slashes, which Mono may start it from.
        private static readonly string[] kFolders = { AdvInstConsts.AiFixedSubPath, AdvInstConsts.AiFixedSubPath.Replace('\\', Path.DirectorySeparatorChar) };

        private readonly bool mMadeUninstallKey;
        private readonly string mTargetsVariable;

        public InstalledTool(bool aInstalled = true)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(kUninstallKey))
                mMadeUninstallKey = key == null;
            Registry.LocalMachine.CreateSubKey(kUninstallKey).Close();
            if (!aInstalled)
                return;

            Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tool");
            foreach (var folder in kFolders)
            {
                Directory.CreateDirectory(Path.Combine(Root, folder));
                File.Copy(Exe, Path.Combine(Root, folder, AdvInstConsts.AIAppExe), true);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(AdvInstConsts.AiPathRegistryVersionsPaths))
                key.SetValue(AdvInstConsts.VersionNumber, Root);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, kTargets), Path.Combine(Root, kTargets), true);
            mTargetsVariable = Environment.GetEnvironmentVariable(kTargetsVariable);
            Environment.SetEnvironmentVariable(kTargetsVariable, Root);
        }

        /// <summary>
        /// The root folder of the installed tool; null when it is not installed.
        /// </summary>
        public string Root { get; private set; }

        /// <summary>
        /// What the installed executable was asked, one run a line (its advinst.log).
        /// </summary>
        public string[] Runs
        {
            get { return kFolders.Select(f => Path.Combine(Root, f, "advinst.log")).Where(File.Exists).SelectMany(File.ReadAllLines).ToArray(); }
        }

        public void Dispose()
        {
            if (Root != null)
            {
                Environment.SetEnvironmentVariable(kTargetsVariable, mTargetsVariable);
                Registry.LocalMachine.DeleteSubKeyTree(AdvInstConsts.AiPathRegistry, false);
                Directory.Delete(Root, true);
            }
            if (mMadeUninstallKey)
                Registry.LocalMachine.DeleteSubKeyTree(kUninstallKey, false);
        }
    }
}
