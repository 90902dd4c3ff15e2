/*
 * Walks GetAdvinstState through its states: NotInstalled with nothing registered, Ready once
 * InstalledTool registers the tool, FloatingLicense after the settings file sets registration mode
 * 2, and NotInstalled again when the newest version's folder value is emptied. ProgramData is
 * pointed at a new temporary folder so that the settings file is written there.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using AdvInstHost;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class ToolStateTests
    {
        [Fact]
        public void StateFollowsTheInstallAndTheLicenceMode()
        {
            var programData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The variable is process-wide and stays set after this test ends.
            Environment.SetEnvironmentVariable("ProgramData", programData);
            // Expansion picks up the redirected ProgramData set just above.
            var settings = Environment.ExpandEnvironmentVariables(@"%ProgramData%\Selbedex\" + AdvInstConsts.ProjectName + @"\Settings.ais");
            try
            {
                Assert.Equal(AIPathFromRegistry.AdvinstState.NotInstalled, AIPathFromRegistry.GetAdvinstState());
                using (new InstalledTool())
                {
                    Assert.Equal(AIPathFromRegistry.AdvinstState.Ready, AIPathFromRegistry.GetAdvinstState());
                    // Registration mode 2 is the value that makes the state FloatingLicense.
                    File.WriteAllText(settings, "[Settings]\nLicense Registration Mode = 2\n");
                    Assert.Equal(AIPathFromRegistry.AdvinstState.FloatingLicense, AIPathFromRegistry.GetAdvinstState());

                    // The newest version registered without a folder has no tool to run.
                    using (var versions = Registry.LocalMachine.OpenSubKey(AdvInstConsts.AiPathRegistryVersionsPaths, true))
                        versions.SetValue(AdvInstConsts.VersionNumber, "");
                    Assert.Equal(AIPathFromRegistry.AdvinstState.NotInstalled, AIPathFromRegistry.GetAdvinstState());
                }
            }
            finally
            {
                // Removes the settings file whether or not the assertions passed.
                File.Delete(settings);
            }
        }
    }
}
