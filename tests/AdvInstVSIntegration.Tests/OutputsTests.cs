/*
 * Checks how the outputs manager of a loaded project's .aip node turns MSBuild task items into
 * projects with output groups, while the tool is not installed. The Item helper gives every item
 * the same project GUID and name, so all the items in one call belong to one project. It also adds
 * each item's group name and any extra metadata pairs.
 */
using System;
using System.IO;
using System.Linq;
using Advinst.Interop;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using AdvInstHost;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class OutputsTests : IDisposable
    {
        // The tool is not installed: the machine has Windows' uninstall key, which the install watcher reads.
        private readonly InstalledTool mNoTool = new InstalledTool(false);

        public void Dispose()
        {
            mNoTool.Dispose();
        }

        /// <summary>
        /// aMetadata holds name, value pairs; an odd count makes the last read go past the end of
        /// the array.
        /// </summary>
        private static ITaskItem Item(string aSpec, string aGroup, params string[] aMetadata)
        {
            var item = new TaskItem(aSpec);
            // The GUID is written in upper case, while the project Id is expected in lower case.
            item.SetMetadata("ProjectGuid", "{AAAAAAAA-2222-3333-4444-555555555555}");
            item.SetMetadata("ProjectName", "App");
            item.SetMetadata("OutputGroup", aGroup);
            for (int i = 0; i < aMetadata.Length; i += 2)
                item.SetMetadata(aMetadata[i], aMetadata[i + 1]);
            return item;
        }

        [Fact]
        public void DetectedItemsBecomeOneProjectWithItsSupportedGroupsInOrder()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var node = ProjectNodeTests.Load(ProjectNodeTests.WriteProject(dir));
            var manager = node.AdvInstFileNodes.Single().OutputsManager;

            var detected = new[]
            {
                Item("/app/bin/readme.txt", "ContentOutput", "CreateShortcut", "False"),
                Item("/app/bin/App.exe", "TargetPath", "CreateShortcut", "False"),
                Item("/app/bin/App.exe", "PrimaryOutput", "CreateShortcut", "False"),
                Item("/app/bin/App.exe", "References", "CreateShortcut", "False", "CopyLocal", "true"),
                Item("/app/bin/Lib.dll", "References", "CreateShortcut", "False", "CopyLocal", "true"),
                Item("/gac/System.dll", "References", "CreateShortcut", "False", "CopyLocal", "false"),
            };

            // Six items of one project come back as a single project.
            var project = Assert.Single(manager.GetAdvinstProjectsOutputs(detected));

            Assert.Equal("{aaaaaaaa-2222-3333-4444-555555555555}", project.Id);
            Assert.Equal("App", project.Name);
            // The groups follow a fixed order, TargetPath, PrimaryOutput, References,
            // ContentOutput, even though ContentOutput was passed first.
            Assert.Equal(new[] { "TargetPath", "PrimaryOutput", "References", "ContentOutput" }, project.OutputGroups.Select(g => g.Name));
            // Of the three reference items only Lib.dll is kept: App.exe, which is also the
            // primary output, and System.dll, which has CopyLocal false, are left out.
            Assert.Equal(new[] { "/app/bin/Lib.dll" }, project.OutputGroups.Single(g => g.Name == "References").OutputFiles);
            // CreateShortcut metadata of False turns off shortcuts on every group.
            Assert.All(project.OutputGroups, g => Assert.False(((IVsOutputGroup2)g).CreateShortcut));

            // A web site's web.config is its primary output: a site without one has none.
            var site = Assert.Single(manager.GetAdvinstProjectsOutputs(new[] { Item("/site/index.html", "WebsiteOutput") }));
            Assert.Equal(new[] { "WebsiteOutput" }, site.OutputGroups.Select(g => g.Name));
        }
    }
}
