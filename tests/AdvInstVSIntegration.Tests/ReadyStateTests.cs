/*
 * Checks the project node's tool state and its .aip child in three setups: an installed tool with
 * an existing .aip, new projects created from templates, and no tool at all. WriteAip writes
 * minimal .aip documents, and InstalledTool sets up the machine's install around each test. The
 * assembly-level attribute runs every test in the assembly one at a time, because they share the
 * registry and solution-wide tool state.
 */
using System;
using System.IO;
using System.Linq;
using AdvInstHost;
using Microsoft.Build.Construction;
using Microsoft.VisualStudio;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Xunit;

// The tests share the machine's registry (the tool's install) and the solution-wide tool state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvInstVSIntegration.Tests
{
    public class ReadyStateTests
    {
        /// <summary>
        /// An .aip of the installed tool's version with the given builds (name and type).
        /// </summary>
        internal static string WriteAip(string aFile, params object[] aBuilds)
        {
            // aBuilds is read as pairs of name and type, and the name fills both Id and Name. For
            // example, ("Msi", t1, "Store", t2) gives Range(0, 2) and two BUILD lines. Integer
            // division drops an odd trailing element.
            var builds = string.Concat(Enumerable.Range(0, aBuilds.Length / 2).Select(i =>
                "  <BUILD Id=\"" + aBuilds[2 * i] + "\" Name=\"" + aBuilds[2 * i] + "\" Type=\"" + aBuilds[2 * i + 1] + "\" />\n"));
            // The root element carries the project type and version constants so the document
            // matches the installed tool's version.
            File.WriteAllText(aFile, "<DOCUMENT Type=\"" + AdvInstConsts.ProjectName + "\" version=\"" + AdvInstConsts.VersionNumber + "\">\n" + builds + "</DOCUMENT>\n");
            return aFile;
        }

        [Fact]
        public void OpenedProjectIsReadyAndItsAipNodeHoldsTheBuildsOfTheAip()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Two builds of different types, one MSI and one UWP, so the check below sees both
            // kinds.
            WriteAip(Path.Combine(dir, "Setup.aip"), "Msi", AdvInstConsts.MSIBUILDTYPE, "Store", AdvInstConsts.UWPBUILDTYPE);
            using (var tool = new InstalledTool())
            {
                var node = new VisualStudio().Open(ProjectNodeTests.WriteProject(dir, "Msi", "Store"));

                Assert.Equal(AIPathFromRegistry.AdvinstState.Ready, node.AdvinstCurrentState);
                var aip = node.AdvInstFileNodes.Single();
                Assert.Equal(AIPathFromRegistry.AdvinstState.Ready, aip.AdvinstState);
                // Opening a ready project must have run the tool with /RegServer, as recorded in
                // the tool's run list.
                Assert.Contains("\"/RegServer\"", tool.Runs);
                // Builds come back in the order the .aip lists them.
                Assert.Equal(new[] { "Msi", "Store" }, aip.AdvinstProject.ProjectObject.Builds.Select(b => b.Name));
            }
        }

        [Fact]
        public void NewProjectGetsItsAipWrittenOnFirstLoadAndTheUwpTemplateOneUwpBuild()
        {
            using (new InstalledTool())
            {
                var location = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Setup");
                new VisualStudio().Create(location, "Setup");
                // The .aip did not exist before; Create must have written a valid one during the
                // first load.
                Assert.True(AiUtils.IsValidAip(Path.Combine(location, "Setup.aip")));
                var saved = ProjectRootElement.Open(Path.Combine(location, "Setup.aiproj"), new Microsoft.Build.Evaluation.ProjectCollection());
                // The saved .aiproj must no longer carry the property that marks a load from
                // template.
                Assert.DoesNotContain(saved.Properties, p => p.Name == AdvInstProjectNode.LOADFROMTEMPLATEPROPNAME);

                location = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Store");
                // The third argument selects the UWP template by its path under the templates
                // folder.
                var uwp = new VisualStudio().Create(location, "Store", Path.Combine("Uwp", "UwpProject.aiproj"));
                var build = Assert.Single(uwp.AdvInstFileNodes.Single().AdvinstProject.ProjectObject.Builds);
                Assert.Equal(AdvInstConsts.UWPBUILDTYPE, build.Type);
                // The UWP build type must appear in the project object and also in the .aip
                // written to disk.
                Assert.Contains("Type=\"" + AdvInstConsts.UWPBUILDTYPE + "\"", File.ReadAllText(Path.Combine(location, "Store.aip")));
            }
        }

        [Fact]
        public void WithNoToolTheProjectIsNotInstalledAndNoServerStarts()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            WriteAip(Path.Combine(dir, "Setup.aip"), "Msi", AdvInstConsts.MSIBUILDTYPE);
            using (new InstalledTool(false))
            {
                var node = new VisualStudio().Open(ProjectNodeTests.WriteProject(dir, "Msi"));

                Assert.Equal(AIPathFromRegistry.AdvinstState.NotInstalled, node.AdvinstCurrentState);
                // With no tool, the .aip node gets no project object.
                Assert.Null(node.AdvInstFileNodes.Single().AdvinstProject);
                // No COM server may be started when the tool is absent.
                Assert.Null(ComServerLauncher.Instance.CurrentServer);

                // Opening the .aip without its project object is left to Visual Studio's own editor.
                var guid = VSConstants.GUID_VSStandardCommandSet97;
                // The Open command on the .aip node must not return S_OK, so the command is not
                // handled here.
                Assert.NotEqual(VSConstants.S_OK, node.ExecCommand(node.AdvInstFileNodes.Single().ID, ref guid, (uint)VSConstants.VSStd97CmdID.Open, 0, IntPtr.Zero, IntPtr.Zero));
            }
        }
    }
}
