using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// A project file loaded through the MPFProj stand-in without Visual Studio, its configuration
    /// properties read and written through the extension's property page base.
    /// </summary>
    public class MpfProjectTests
    {
        private static readonly Guid kPage = new Guid("f84ac954-0000-0000-0000-000000000001");

        private class SetupProject : ProjectNode
        {
            public override Guid ProjectGuid => new Guid("840c416c-b8f3-42bc-b0dd-f6bb14c9f8cb");

            public override string ProjectType => "Setup";

            protected override Guid[] GetConfigurationIndependentPropertyPages() => new[] { kPage };
        }

        private class Page : AdvInstCommonPropertyPage
        {
            public override Control Control => null;

            protected override int ApplyChanges() => 0;

            protected override void BindProperties()
            {
            }
        }

        private static ProjectConfig[] Configurations(ProjectNode aProject)
        {
            IVsCfgProvider provider;
            aProject.GetCfgProvider(out provider);
            var count = new uint[1];
            provider.GetCfgs(0, null, count, null);
            var configs = new IVsCfg[count[0]];
            provider.GetCfgs(0, configs, null, null);
            return configs.Cast<ProjectConfig>().ToArray();
        }

        [Fact]
        public void ProjectLoadsItsTreeAndConfigurationPropertiesRoundTrip()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var file = Path.Combine(dir, "Setup.aiproj");
            File.WriteAllText(file, "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <PropertyGroup><Configuration Condition=\" '$(Configuration)' == '' \">Debug</Configuration><OutputType>msi</OutputType></PropertyGroup>\n" +
                "  <PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \"><OutputPath>bin\\Debug\\</OutputPath><DebugArchitecture>x86</DebugArchitecture></PropertyGroup>\n" +
                "  <PropertyGroup Condition=\" '$(Configuration)' == 'Release' \"><OutputPath>bin\\Release\\</OutputPath><DebugArchitecture>x86</DebugArchitecture></PropertyGroup>\n" +
                "  <ItemGroup><Content Include=\"Setup.aip\" /></ItemGroup>\n" +
                "  <ItemGroup><ProjectReference Include=\"App\\App.csproj\"><Project>{AAAAAAAA-2222-3333-4444-555555555555}</Project><Name>App</Name>" +
                "<OutputsToImport>PrimaryOutput</OutputsToImport></ProjectReference></ItemGroup>\n</Project>\n");

            var project = new SetupProject();
            project.Load(file, null, null, 0);

            Assert.Equal("msi", project.GetProjectProperty("OutputType"));
            var references = project.GetReferenceContainer().EnumReferences();
            Assert.Equal(new[] { "App" }, references.Select(r => r.Caption));
            Assert.Equal("PrimaryOutput", references[0].ItemNode.GetMetadata("OutputsToImport"));
            Assert.Equal(Path.Combine(dir, "Setup.aip"), project.FirstChild.NextSibling.Url);

            var page = new Page();
            page.SetObjects(2, Configurations(project));
            Assert.Equal(new[] { "Debug", "Release" }, page.ProjectConfigs.Select(c => c.ConfigName));
            Assert.Equal(string.Empty, page.GetConfigProperty("OutputPath"));
            Assert.Equal("x86", page.GetConfigProperty("DebugArchitecture"));
            page.SetConfigProperty("DebugArchitecture", "x64");
            project.Save(null, 1, 0);
            Assert.Equal(kPage.ToString("B"), project.GetProperty((int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList));
            project.Close();

            var reloaded = new SetupProject();
            reloaded.Load(file, null, null, 0);
            Assert.All(Configurations(reloaded), c => Assert.Equal("x64", c.GetConfigurationProperty("DebugArchitecture", false)));
            reloaded.Close();
        }
    }
}
