/*
 * Exercises the jobs of an installer project with the tool reported as installed, each test
 * opening a project written to a fresh temp folder through the VisualStudio host. The helpers
 * write the .aiproj with one conditioned PropertyGroup per configuration. WasRun polls the tool's
 * run log, because the launched tool logs asynchronously. Commands reach the node through
 * ExecCommand, the Debug page through SetObjects and Apply, and disk changes through
 * IVsFileChangeEvents. The InstallShield conversion goes through AdvInstIsprojImporter, with fakes
 * of the solution that create and close projects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using AdvInstHost;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// The jobs of an installer project in the tool's Ready state: adding its .aip, the Debug page,
    /// editing in the tool, reloading on an outside change and converting an InstallShield project.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Returns a new uniquely named folder under the temp path; a non-empty aName adds a
        /// subfolder of that name inside it, and that subfolder is what gets returned.
        /// </summary>
        internal static string NewFolder(string aName = "")
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), aName)).FullName;
        }

        /// <summary>
        /// dir/Setup.aiproj with the configurations (each with aProperties) and aAip, when given, as its item.
        /// </summary>
        private static string WriteProject(string aDir, string aAip, string aProperties, params string[] aConfigurations)
        {
            var file = Path.Combine(aDir, "Setup.aiproj");
            // For example, configurations All and Msi give two groups, conditioned on 'All' and
            // 'Msi', with OutputPath bin\All\ and bin\Msi\, each followed by aProperties; a null
            // aAip leaves out the ItemGroup.
            File.WriteAllText(file, "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                string.Concat(aConfigurations.Select(c => "  <PropertyGroup Condition=\" '$(Configuration)' == '" + c + "' \"><OutputPath>bin\\" + c + "\\</OutputPath>" + aProperties + "</PropertyGroup>\n")) +
                (aAip == null ? "" : "  <ItemGroup><Compile Include=\"" + aAip + "\" /></ItemGroup>\n") + "</Project>\n");
            return file;
        }

        [Fact]
        public void AipAddedThroughTheAddItemDialogBecomesTheAipNodeAndItsBuildsTheConfigurationsUntilRemoved()
        {
            // The .aip has two builds, Msi of the MSI type and Store of the UWP type, and lies in
            // a folder apart from the project's.
            var source = ReadyStateTests.WriteAip(Path.Combine(NewFolder(), "Setup.aip"), "Msi", AdvInstConsts.MSIBUILDTYPE, "Store", AdvInstConsts.UWPBUILDTYPE);
            using (new InstalledTool())
            {
                // Registering the fake dialog on the site makes the Add Existing Item command call
                // AddItem with the .aip path, as though the user had picked that file.
                var host = new VisualStudio();
                // Visual Studio's Add Existing Item dialog adds the chosen file to the project that opened it.
                // (Drop and paste reach the same AddItem through shell32/OLE clipboard calls, which Mono lacks.)
                host.Site.Add(typeof(IVsAddProjectItemDlg), Fake.Of<IVsAddProjectItemDlg>(new Dictionary<string, Func<object[], object>>
                {
                    { "AddProjectItemDlg", a => ((IVsProject3)a[2]).AddItem((uint)a[0], VSADDITEMOPERATION.VSADDITEMOP_OPENFILE, null, 1,
                        new[] { source }, IntPtr.Zero, new VSADDRESULT[1]) }
                }));
                // The project starts with only the All configuration and no .aip item.
                var node = host.Open(WriteProject(NewFolder(), null, "", "All"));
                var guid = VSConstants.GUID_VSStandardCommandSet97;

                // The command runs on the project node itself, whose own ID makes it the target.
                Assert.Equal(VSConstants.S_OK, node.ExecCommand(node.ID, ref guid, (uint)VSConstants.VSStd97CmdID.AddExistingItem, 0, IntPtr.Zero, IntPtr.Zero));

                var aip = Assert.Single(node.AdvInstFileNodes);
                // Although the file was picked from another folder, the node's Url lies in the
                // project's folder.
                Assert.Equal(Path.Combine(Path.GetDirectoryName(node.ProjectFilePath), "Setup.aip"), aip.Url);
                Assert.Equal(new[] { "Msi", "Store" }, aip.AdvinstProject.ProjectObject.Builds.Select(b => b.Name));
                // Each build of the .aip adds a configuration beside All.
                Assert.Equal(new[] { "All", "Msi", "Store" }, VisualStudio.ConfigurationNames(node));

                // This removes the item from the project rather than deleting it; afterwards the
                // build configurations go away and only All remains.
                ErrorHandler.ThrowOnFailure(((IVsHierarchyDeleteHandler)node).DeleteItem((uint)__VSDELETEITEMOPERATION.DELITEMOP_RemoveFromProject, aip.ID));

                Assert.Empty(node.AdvInstFileNodes);
                Assert.Equal(new[] { "All" }, VisualStudio.ConfigurationNames(node));
            }
        }

        [Fact]
        public void DebugPageReadsTheStoredAppAndArchitectureAndWritesNewOnesToEveryConfiguration()
        {
            var dir = NewFolder();
            // Both UWP builds offer the architectures x86 and x64 and the applications App1 and
            // App2, so the page can hold either choice.
            var package = "<UWP_PACKAGE Id=\"Store\"><ARCHITECTURE>x86</ARCHITECTURE><ARCHITECTURE>x64</ARCHITECTURE>" +
                "<APPLICATION Id=\"App1\" /><APPLICATION Id=\"App2\" /><DESKTOP_PLATFORM /><SERVER_PLATFORM /></UWP_PACKAGE>";
            File.WriteAllText(Path.Combine(dir, "Setup.aip"), "<DOCUMENT Type=\"" + AdvInstConsts.ProjectName + "\" version=\"" + AdvInstConsts.VersionNumber + "\">\n" +
                string.Concat(new[] { "Store1", "Store2" }.Select(b => "<BUILD Id=\"" + b + "\" Name=\"" + b + "\" Type=\"" + AdvInstConsts.UWPBUILDTYPE + "\">" + package + "</BUILD>\n")) +
                "</DOCUMENT>\n");
            // Every configuration starts with App1 and x86 stored as DebugAppId and
            // DebugArchitecture.
            var file = WriteProject(dir, "Setup.aip", "<DebugAppId>App1</DebugAppId><DebugArchitecture>x86</DebugArchitecture>", "All", "Store1", "Store2");
            using (new InstalledTool())
            {
                var node = new VisualStudio().Open(file);
                var page = new AdvInstDebugPropertyPage();
                var configs = PropertyPageTests.Configurations(node);
                // Giving the page all three configurations lets it read them and later write to
                // every one of them.
                page.SetObjects((uint)configs.Length, configs);
                var control = (AdvInstDebugPropertyControl)page.Control;
                Assert.Equal("App1", control.DebugAppId);
                Assert.Equal("x86", control.DebugArchitecture);

                control.DebugAppId = "App2";
                control.DebugArchitecture = "x64";
                // Apply changes the configurations in memory; Save then writes them to the .aiproj
                // so that a new host can read them back.
                Assert.Equal(VSConstants.S_OK, page.Apply());
                node.Save(null, 1, 0);

                // A second host reopens the file, so the values checked below come from disk.
                var reloaded = new VisualStudio().Open(file);
                Assert.All(PropertyPageTests.Configurations(reloaded).Cast<ProjectConfig>(), c => Assert.Equal("App2", c.GetConfigurationProperty("DebugAppId", false)));
                page = new AdvInstDebugPropertyPage();
                configs = PropertyPageTests.Configurations(reloaded);
                page.SetObjects((uint)configs.Length, configs);
                control = (AdvInstDebugPropertyControl)page.Control;
                Assert.Equal("App2", control.DebugAppId);
                Assert.Equal("x64", control.DebugArchitecture);
            }
        }

        /// <summary>
        /// Waits a little for the stand-in tool, which runs on its own, to log the run.
        /// </summary>
        private static bool WasRun(InstalledTool aTool, string aLine)
        {
            // Polls at most 100 times, 100 ms apart, so it gives up after about ten seconds; the
            // final check reports whether the line arrived.
            for (int i = 0; i < 100 && !aTool.Runs.Contains(aLine); i++)
                System.Threading.Thread.Sleep(100);
            return aTool.Runs.Contains(aLine);
        }

        [Fact]
        public void EditInToolSavesTheAipAndStartsTheToolWithItsQuotedPathAndTheDesignerView()
        {
            // The folder name contains a space, which is why the expected run line wraps the path
            // in quotes.
            var dir = NewFolder("My Setup");
            ReadyStateTests.WriteAip(Path.Combine(dir, "Setup.aip"), "Msi", AdvInstConsts.MSIBUILDTYPE);
            using (var tool = new InstalledTool())
            {
                var node = new VisualStudio().Open(WriteProject(dir, "Setup.aip", "", "Msi"));
                var aip = node.AdvInstFileNodes.Single();
                // The change exists only in memory; the file check below shows that the command
                // saved it before it launched the tool.
                aip.AdvinstProject.ProjectObject.SetProperty("ProductName", "Edited");
                var guid = GuidList.GuidAdvInstVSCmdSet;

                // 0x103: the Edit-in-tool command of the .aip node (its kCmdIdEditInAi).
                Assert.Equal(VSConstants.S_OK, node.ExecCommand(aip.ID, ref guid, 0x103, 0, IntPtr.Zero, IntPtr.Zero));

                Assert.Contains("Value=\"Edited\"", File.ReadAllText(aip.Url));
                // The launch is checked in the tool's log, which is polled because the tool runs
                // separately.
                Assert.True(WasRun(tool, "\"" + aip.Url + "\""));

                // The designer's Edit command (ProjectDesignerViewModel.EditInAipCmd) saves the same
                // way and passes the view of the selected page ("files" for the Files page); its view
                // model needs WPF from its constructor on (AIPProductDetails), so its last step is run.
                AiUtils.EditInAI(aip.Url, "files");
                // Each argument is quoted on its own: the path, then -view, then the view name.
                Assert.True(WasRun(tool, "\"" + aip.Url + "\" \"-view\" \"files\""));
            }
        }

        [Fact]
        public void AipChangedOnDiskIsReloadedWhenTheChangeNoticeNamesItOnly()
        {
            var dir = NewFolder();
            ReadyStateTests.WriteAip(Path.Combine(dir, "Setup.aip"), "Msi", AdvInstConsts.MSIBUILDTYPE);
            using (new InstalledTool())
            {
                var node = new VisualStudio().Open(WriteProject(dir, "Setup.aip", "", "Msi"));
                var aip = node.AdvInstFileNodes.Single();
                // The .aip node itself receives the file change notices.
                IVsFileChangeEvents events = aip;
                var other = Path.Combine(dir, "Readme.txt");
                // The file on disk now has a second build, but the node has not been told yet.
                ReadyStateTests.WriteAip(aip.Url, "Msi", AdvInstConsts.MSIBUILDTYPE, "Store", AdvInstConsts.UWPBUILDTYPE);

                // A notice that names only another file leaves the loaded builds unchanged.
                events.FilesChanged(1, new[] { other }, new[] { (uint)_VSFILECHANGEFLAGS.VSFILECHG_Time });
                Assert.Equal(new[] { "Msi" }, aip.AdvinstProject.ProjectObject.Builds.Select(b => b.Name));

                // Once the notice also names the .aip, the node reloads it and sees Store.
                events.FilesChanged(2, new[] { other, aip.Url }, new[] { (uint)_VSFILECHANGEFLAGS.VSFILECHG_Time, (uint)_VSFILECHANGEFLAGS.VSFILECHG_Time });
                Assert.Equal(new[] { "Msi", "Store" }, aip.AdvinstProject.ProjectObject.Builds.Select(b => b.Name));
            }
        }

        [Fact]
        public void ConvertedInstallShieldProjectBecomesAnInstallerProjectHoldingItsIslAndIsRemovedFromTheSolution()
        {
            var solutionDir = NewFolder() + Path.DirectorySeparatorChar;
            var source = Path.Combine(NewFolder("Legacy"), "Legacy.isproj");
            // The .isl beside the .isproj holds a Property table with a name and a version, and a
            // File table whose FileName uses the MSI short|long form and whose source path is
            // relative.
            File.WriteAllText(Path.ChangeExtension(source, "isl"), "<msi>\n" +
                "<table name=\"Property\"><col>Property</col><col>Value</col>\n" +
                "<row><td>ProductName</td><td>Legacy App</td></row><row><td>ProductVersion</td><td>2.1.0</td></row></table>\n" +
                "<table name=\"File\"><col>File</col><col>FileName</col><col>ISBuildSourcePath</col>\n" +
                "<row><td>app.exe</td><td>APP~1.EXE|App.exe</td><td>bin\\App.exe</td></row></table>\n</msi>\n");
            VisualStudio host = null;
            AdvInstProjectNode created = null;
            string createdName = null;
            // Records the arguments of each CloseSolutionElement call.
            var closed = new List<object[]>();

            // Visual Studio's part: the solution creates the project from its template, then lists it.
            var createdProject = Fake.Of<Project>(new Dictionary<string, Func<object[], object>> { { "get_Name", a => createdName } });
            var solution = Fake.Of<Solution>(new Dictionary<string, Func<object[], object>>
            {
                { "AddFromTemplate", a =>
                    {
                        createdName = (string)a[2];
                        created = host.Create(((string)a[1]).Replace('\\', Path.DirectorySeparatorChar), createdName);
                        return null;
                    } },
                { "get_Projects", a => Fake.Of<Projects>(new Dictionary<string, Func<object[], object>>
                    { { "GetEnumerator", b => new[] { createdProject }.GetEnumerator() } }) }
            });
            // The source project, selected in Solution Explorer.
            var isproj = Fake.Of<IVsHierarchy>(new Dictionary<string, Func<object[], object>>
            {
                { "GetCanonicalName", a => { a[1] = source; return 0; } },
                { "GetProperty", a => { a[2] = "Legacy"; return 0; } }
            });
            using (new InstalledTool())
            {
                host = new VisualStudio(Fake.Of<IVsSolution>(new Dictionary<string, Func<object[], object>>
                    {
                        { "GetSolutionInfo", a => { a[0] = solutionDir; return 0; } },
                        { "CloseSolutionElement", a => { closed.Add(a); return 0; } }
                    }), Fake.Of<DTE>(new Dictionary<string, Func<object[], object>> { { "get_Solution", a => solution } }));

                // AdvInstConvertCmd.OnConvertToAiProj offers a WPF download dialog while the tool is
                // missing (Mono has no WPF to compile it): the steps past it, for the selected
                // .isproj, are its importer's, made with the command's service provider, the package.
                Assert.Equal(VSConstants.S_OK, new AdvInstIsprojImporter(host.Package).Convert(isproj));

                // The solution folder is fresh, so no folder takes this name and it gets no
                // number, unlike Setup_advinst1 in the importer test.
                Assert.Equal("Legacy_advinst", createdName);
                var project = created.AdvInstFileNodes.Single().AdvinstProject.ProjectObject;
                Assert.Equal("Legacy App", project.GetProperty("ProductName"));
                Assert.Equal("2.1.0", project.GetProperty("ProductVersion"));
                // The relative ISBuildSourcePath is resolved against the .isproj folder, and the
                // file takes the long part of its FileName as its name.
                Assert.Equal(Path.Combine(Path.GetDirectoryName(source), "bin", "App.exe"), project.Files.Single(f => f.Name == "App.exe").SourcePath);
                // The converted data is written into the new .aip file, not only held in memory.
                Assert.Contains("Legacy App", File.ReadAllText(created.AdvInstFileNodes.Single().Url));
                var close = Assert.Single(closed);
                // The source project is closed with the delete option, and the call receives the
                // same hierarchy object that was converted.
                Assert.Equal((uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_DeleteProject, close[0]);
                Assert.Same(isproj, close[1]);
            }
        }
    }
}
