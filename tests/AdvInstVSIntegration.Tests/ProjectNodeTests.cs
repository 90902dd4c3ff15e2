using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using EnvDTE;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class ProjectNodeTests
    {
        private const BindingFlags kPrivate = BindingFlags.Instance | BindingFlags.NonPublic;

        internal static AdvInstProjectNode Load(string aProjectFile)
        {
            var site = new FakeSite()
                .Add(typeof(IVsDebugger), Fake.Of<IVsDebugger>())
                .Add(typeof(DTE), Fake.Of<DTE>())
                .Add(typeof(SVsSolution), Fake.Of<IVsSolution>());
            // The package can't be built here (no WPF under Mono): an unconstructed one with its
            // service tables stands in for the loaded package.
            var package = (AdvInstVSIntegrationPackage)FormatterServices.GetUninitializedObject(typeof(AdvInstVSIntegrationPackage));
            foreach (var field in new[] { typeof(AsyncPackage).GetField("asyncServices", kPrivate), typeof(Package).GetField("_servicesLock", kPrivate), typeof(Package).GetField("_providerLock", kPrivate) })
                field.SetValue(package, Activator.CreateInstance(field.FieldType));
            var node = new AdvInstProjectNode(package);
            node.SetSite(site);
            node.Load(aProjectFile, null, null, 0);
            return node;
        }

        internal static string WriteProject(string aDir)
        {
            var file = Path.Combine(aDir, "Setup.aiproj");
            File.WriteAllText(file, "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <PropertyGroup><Configuration Condition=\" '$(Configuration)' == '' \">Debug</Configuration></PropertyGroup>\n" +
                "  <PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \"><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup>\n" +
                "  <PropertyGroup Condition=\" '$(Configuration)' == 'Release' \"><OutputPath>bin\\Release\\</OutputPath></PropertyGroup>\n" +
                "  <ItemGroup><Compile Include=\"Setup.aip\" /></ItemGroup>\n" +
                "  <ItemGroup><ProjectReference Include=\"App\\App.csproj\"><Project>{AAAAAAAA-2222-3333-4444-555555555555}</Project><Name>App</Name>" +
                "<OutputsToImport>PrimaryOutput</OutputsToImport></ProjectReference></ItemGroup>\n</Project>\n");
            return file;
        }

        [Fact]
        public void ProjectLoadsConfigurationsAipNodeAndReference()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var node = Load(WriteProject(dir));

            IVsCfgProvider provider;
            node.GetCfgProvider(out provider);
            Assert.Equal("AdvInstConfigProvider", provider.GetType().Name);
            var count = new uint[1];
            ((IVsCfgProvider2)provider).GetCfgNames(0, null, count);
            var names = new string[count[0]];
            ((IVsCfgProvider2)provider).GetCfgNames(count[0], names, count);
            Assert.Equal(new[] { "Debug", "Release" }, names.OrderBy(n => n));

            var aip = Assert.Single(node.AdvInstFileNodes);
            Assert.Equal(Path.Combine(dir, "Setup.aip"), aip.Url);
            var reference = Assert.IsType<AdvinstProjectReferenceNode>(Assert.Single(aip.GetReferencedProjects()));
            Assert.Equal("App", reference.Caption);
            Assert.Equal(new[] { "PrimaryOutput" }, reference.GetOutputs());
        }
    }
}
