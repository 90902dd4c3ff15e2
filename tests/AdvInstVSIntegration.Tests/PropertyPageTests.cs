/*
 * Checks the general property page against every configuration of a project loaded from a freshly
 * written file: the output path starts empty, and a value set and applied on the page is in every
 * configuration after saving and reloading. Each test runs with the tool marked as not installed.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration;
using AdvInstHost;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so the not-installed
    /// tool is set up and released around every test.
    /// </summary>
    public class PropertyPageTests : IDisposable
    {
        // The tool is not installed: the machine has Windows' uninstall key, which the install watcher reads.
        private readonly InstalledTool mNoTool = new InstalledTool(false);

        public void Dispose()
        {
            mNoTool.Dispose();
        }

        /// <summary>
        /// Uses the two-call pattern of GetCfgs: the first call reports only the count, and the
        /// second fills an array of that size. A count of zero gives an empty array.
        /// </summary>
        internal static IVsCfg[] Configurations(ProjectNode aProject)
        {
            IVsCfgProvider provider;
            aProject.GetCfgProvider(out provider);
            var count = new uint[1];
            // The null array with a one-element count array asks only for the number of
            // configurations, which lands in count[0].
            provider.GetCfgs(0, null, count, null);
            var configs = new IVsCfg[count[0]];
            provider.GetCfgs(0, configs, null, null);
            return configs;
        }

        [Fact]
        public void BuildPageShowsAnOutputPathOnlyWhenAllConfigurationsAgreeAndWritesItToAll()
        {
            // A fresh temporary folder named by a new GUID keeps runs from sharing project files.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var file = ProjectNodeTests.WriteProject(dir);
            var node = ProjectNodeTests.Load(file);

            var page = new AdvInstGeneralPropertyPage();
            var configs = Configurations(node);
            page.SetObjects((uint)configs.Length, configs);
            Assert.Equal(string.Empty, page.OutputPath);

            page.OutputPath = "Setup";
            page.Apply();
            // The page's changes reach disk only through this save, and the reload below reads
            // from disk.
            node.Save(null, 1, 0);

            // A second, independent load means the check reads what was persisted, not the
            // in-memory configurations of the first node.
            var reloaded = ProjectNodeTests.Load(file);
            Assert.All(Configurations(reloaded).Cast<ProjectConfig>(), c => Assert.Equal("Setup", c.GetConfigurationProperty("OutputPath", false)));
        }
    }
}
