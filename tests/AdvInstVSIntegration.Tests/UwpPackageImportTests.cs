using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Advinst.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils.Uwp;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class UwpPackageImportTests
    {
        /// <summary>
        /// An MSIX imported into a project (the appx template path) keeps, after a save and a
        /// reload, the unpacked manifest where the Debug launch looks for it (PackageExtensions).
        /// </summary>
        [Fact]
        public void ImportedPackageManifestIsFoundAfterReload()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var msix = Path.Combine(dir, "App.msix");
            using (var zip = ZipFile.Open(msix, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("AppxManifest.xml").Open()))
                {
                    writer.Write("<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\">" +
                        "<Identity Name=\"Co.App\" Version=\"1.2.3.0\" ProcessorArchitecture=\"x64\" Publisher=\"CN=Co\"/>" +
                        "<Dependencies><TargetDeviceFamily Name=\"Windows.Desktop\" MinVersion=\"10.0.17763.0\" MaxVersionTested=\"10.0.22000.0\"/></Dependencies>" +
                        "<Applications><Application Id=\"App\" Executable=\"App\\App.exe\"/></Applications></Package>");
                }
                using (var writer = new StreamWriter(zip.CreateEntry("App/App.exe").Open()))
                {
                    writer.Write("exe");
                }
            }
            var aip = Path.Combine(dir, "Setup.aip");
            var imported = new AdvinstProject();
            imported.ImportUwpAppx(msix, dir);
            imported.SaveAs(aip);

            IAdvinstProject project = new AdvinstProject();
            project.LoadFromFile(aip);
            IAdvinstBuild build = project.Builds.Single();
            IUwpPackage package = project.GetBuildUwpPackage(build);

            Assert.Equal(AdvinstBuildType.AdvinstBuildTypeUwp, build.Type);
            Assert.Equal("x64", package.Architectures.Single());
            Assert.True(File.Exists(package.GetAppxManifest("x64")));
            Assert.Equal("App", package.Applications.Single().Id);
            Assert.True(File.Exists(package.Applications.Single().ExecutableFile));
            Assert.Equal("10.0.17763.0", package.DesktopPlatform.MinVersion);
        }
    }
}
