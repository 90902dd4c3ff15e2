/*
 * Loads installer projects through the package's project factory, with the tool reported as not
 * installed, and checks what the node builds from the .aiproj and the .aip. WriteProject gives
 * each test a project with one configuration group per name, a Setup.aip item and a reference to
 * an App project. Fakes of IVsSolution and DTE supply only the calls each test reaches. The
 * package's shared solution state is reset after the licence test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.VsPackage.Utils;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using AdvInstHost;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class ProjectNodeTests : IDisposable
    {
        // The tool is not installed: the machine has Windows' uninstall key, which the install watcher reads.
        private readonly InstalledTool mNoTool = new InstalledTool(false);

        public void Dispose()
        {
            mNoTool.Dispose();
        }

        /// <summary>
        /// Opens a project as Visual Studio does, through the package's project factory.
        /// </summary>
        internal static AdvInstProjectNode Load(string aProjectFile, IVsSolution aSolution = null, DTE aDte = null)
        {
            return new VisualStudio(aSolution, aDte).Open(aProjectFile);
        }

        internal static string WriteProject(string aDir, params string[] aConfigurations)
        {
            var file = Path.Combine(aDir, "Setup.aiproj");
            // With no names given, the configurations are Debug and Release.
            var configurations = (aConfigurations.Length > 0 ? aConfigurations : new[] { "Debug", "Release" })
                .Select(c => "  <PropertyGroup Condition=\" '$(Configuration)' == '" + c + "' \"><OutputPath>bin\\" + c + "\\</OutputPath></PropertyGroup>\n");
            // Only the .aiproj is written; Setup.aip is named as an item, but no such file is
            // created here.
            File.WriteAllText(file, "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                string.Concat(configurations) +
                "  <ItemGroup><Compile Include=\"Setup.aip\" /></ItemGroup>\n" +
                "  <ItemGroup><ProjectReference Include=\"App\\App.csproj\"><Project>{AAAAAAAA-2222-3333-4444-555555555555}</Project><Name>App</Name>" +
                "<OutputsToImport>PrimaryOutput</OutputsToImport></ProjectReference></ItemGroup>\n</Project>\n");
            return file;
        }

        [Fact]
        public void ProjectLoadsConfigurationsAipNodeAndReference()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var file = WriteProject(dir);
            // A group for a platform only names no configuration.
            File.WriteAllText(file, File.ReadAllText(file).Replace("  <ItemGroup><Compile", "  <PropertyGroup Condition=\"'$(Platform)'=='x86'\" />\n  <ItemGroup><Compile"));
            var node = Load(file);

            IVsCfgProvider provider;
            node.GetCfgProvider(out provider);
            // The project's configurations come from its own provider class.
            Assert.Equal("AdvInstConfigProvider", provider.GetType().Name);
            Assert.Equal(new[] { "Debug", "Release" }, VisualStudio.ConfigurationNames(node));

            var aip = Assert.Single(node.AdvInstFileNodes);
            Assert.Equal(Path.Combine(dir, "Setup.aip"), aip.Url);
            // The .aip node's referenced project comes from the ProjectReference item, and its
            // outputs come from OutputsToImport.
            var reference = Assert.IsType<AdvinstProjectReferenceNode>(Assert.Single(aip.GetReferencedProjects()));
            Assert.Equal("App", reference.Caption);
            Assert.Equal(new[] { "PrimaryOutput" }, reference.GetOutputs());
        }

        [Fact]
        public void BuildsAddedToTheAipComeBackAndBecomeConfigurations()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The configurations already match the new project's build, so that the reconcile only
            // adds: deleting one asks the .aip node's own project, which needs the running tool.
            var node = Load(WriteProject(dir, "DefaultBuild"));
            var aip = node.AdvInstFileNodes.Single();

            // A fresh extender writes a new .aip at the node's path, where WriteProject left no
            // file.
            var project = new AdvinstProjectExtender(node.Site, aip.OutputsManager);
            project.Save(aip.Url);
            Assert.True(AiUtils.IsValidAip(aip.Url));
            project.AddBuild("Store", AdvInstConsts.UWPBUILDTYPE);
            // Save with no path writes back to the file that was last saved.
            project.Save();

            var reloaded = new AdvinstProjectExtender(node.Site, aip.OutputsManager);
            // Subscribing before the load lets the new build list reach the node, which then
            // reconciles its configurations.
            reloaded.AipBuildListUpdated += node.OnUpdatedBuilds;
            reloaded.LoadFromFile(aip.Url);

            Assert.Contains(reloaded.ProjectObject.Builds, b => b.Name == "Store" && b.Type == AdvInstConsts.UWPBUILDTYPE);
            var builds = reloaded.ProjectObject.Builds.Select(b => b.Name);
            // The expected list is sorted, so here it reads All, DefaultBuild, Store.
            Assert.Equal(builds.Concat(new[] { "All" }).OrderBy(n => n), VisualStudio.ConfigurationNames(node));
        }

        [Fact]
        public void OutputAddedThroughTheOutputsManagerBecomesAProjectReference()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Any project the code asks about gets this GUID|path reference string.
            var solution = Fake.Of<IVsSolution>(new Dictionary<string, Func<object[], object>>
            {
                { "GetProjrefOfProject", a => { a[1] = "{BBBBBBBB-2222-3333-4444-555555555555}|Lib\\Lib.csproj"; return 0; } }
            });
            var node = Load(WriteProject(dir), solution);
            var aip = node.AdvInstFileNodes.Single();
            // The Kind GUID is Visual Studio's C# project type.
            var lib = Fake.Of<Project>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Kind", a => "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" },
                { "get_Name", a => "Lib" },
                { "get_UniqueName", a => "Lib\\Lib.csproj" },
                { "get_FullName", a => Path.Combine(dir, "Lib", "Lib.csproj") }
            });

            // The manager is reached through the node's OutputsManager property rather than a
            // direct field.
            IProjectOutputsManager manager = (IProjectOutputsManager)aip.GetProperty((int)AdvInstVshPropsSet.OutputsManager);
            manager.NotifyProjectChanged(this, new ProjectOutputChangeEventArgs
            {
                Project = lib, Reason = ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded, OutputName = "PrimaryOutput", CreateShortcut = false
            });

            var reference = aip.GetReferencedProjects().Single(r => r.Caption == "Lib");
            Assert.Equal(new[] { "PrimaryOutput" }, reference.GetOutputs());
            Assert.False(reference.CreateShortcut);
            // The reference item's Include is the path part of the reference string, compared
            // using the OS's separators.
            Assert.Equal(Path.Combine("Lib", "Lib.csproj"), reference.ItemNode.Item.EvaluatedInclude.Replace('\\', Path.DirectorySeparatorChar));
        }
    
        [Fact]
        public void NewProjectFromTheTemplateIsMarkedToBuildItsAipOnFirstLoad()
        {
            // The Setup folder does not exist yet; Create makes it, together with the .aiproj and
            // the .aip.
            var location = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Setup");
            var node = new VisualStudio().Create(location, "Setup");

            Assert.True(node.IsNewProject);
            Assert.True(File.Exists(Path.Combine(location, "Setup.aip")));
            Assert.Single(node.AdvInstFileNodes);
            var saved = Microsoft.Build.Construction.ProjectRootElement.Open(Path.Combine(location, "Setup.aiproj"), new Microsoft.Build.Evaluation.ProjectCollection());
            // The flag is saved as the string "True".
            Assert.Equal(true.ToString(), saved.Properties.Single(p => p.Name == AdvInstProjectNode.LOADFROMTEMPLATEPROPNAME).Value);
        }
    
        [Fact]
        public void ReleasingTheFloatingLicenceSwitchesEveryInstallerProjectOfTheSolution()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            AdvInstProjectNode node = null;
            // The solution holds one C# project and one whose Kind is the installer project
            // factory GUID in braced form.
            var projects = new[]
            {
                Fake.Of<Project>(new Dictionary<string, Func<object[], object>> { { "get_Kind", a => "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" } }),
                Fake.Of<Project>(new Dictionary<string, Func<object[], object>> { { "get_Kind", a => GuidList.GuidAdvInstProjectFactory.ToString("B") } })
            };
            var dte = Fake.Of<DTE>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Solution", a => Fake.Of<Solution>(new Dictionary<string, Func<object[], object>>
                    { { "get_Projects", b => Fake.Of<Projects>(new Dictionary<string, Func<object[], object>> { { "GetEnumerator", c => projects.GetEnumerator() } }) } }) }
            });
            // The lambda reads node when it is called, so it returns the node assigned on the next
            // line.
            var solution = Fake.Of<IVsSolution>(new Dictionary<string, Func<object[], object>> { { "GetProjectOfUniqueName", a => { a[1] = node; return 0; } } });
            node = Load(WriteProject(dir), solution, aDte: dte);
            IAdvinstDataProvider aip = node.AdvInstFileNodes.Single();
            var changes = new List<AIPathFromRegistry.AdvinstState>();
            // Records each state that the .aip node reports through its change event.
            aip.AdvinstStateChanged += (s, e) => changes.Add(e.NewValue);
            try
            {
                aip.ReleaseLicense();

                // Exactly one change, to FloatingLicense, is raised.
                Assert.Equal(new[] { AIPathFromRegistry.AdvinstState.FloatingLicense }, changes.ToArray());
                Assert.Equal(AIPathFromRegistry.AdvinstState.FloatingLicense, aip.AdvinstState);
                Assert.Equal(AIPathFromRegistry.AdvinstState.FloatingLicense, AdvInstVSIntegrationPackage.AdvinstSolutionState);
                Assert.False(aip.HasFloatingLicenseAcquired);
            }
            finally
            {
                // The solution state is static on the package class, so it is reset here to keep
                // it from leaking into other tests.
                AdvInstVSIntegrationPackage.AdvinstSolutionState = AIPathFromRegistry.AdvinstState.NotInstalled;
            }
        }
    }
}
