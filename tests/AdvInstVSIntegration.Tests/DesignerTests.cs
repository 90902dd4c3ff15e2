using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Advinst.Interop;
using AdvInstHost;
using Microsoft.Build.Construction;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.Properties;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders.File;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.Uwp;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// The .aip designer's pages on a project opened in the Ready state. Visual Studio makes the editor
    /// (EditorPane, whose constructor makes the WPF designer and its ProjectDesignerViewModel) and then
    /// loads the document (EditorPane.LoadDocData). Mono has no WPF: the pane and the view models whose
    /// constructors need it (the property-grid pages group their rows through CollectionViewSource,
    /// ProjectDesignerViewModel makes such pages) are made without their constructors, given what those
    /// keep and joined to the project events the constructors join; the rest runs as it is.
    /// </summary>
    public class DesignerTests
    {
        private const BindingFlags kDeclared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// An object its constructor cannot make here, made without it and given the members (name,
        /// value pairs) the constructor sets.
        /// </summary>
        private static T Made<T>(params object[] aMembers)
        {
            object made = FormatterServices.GetUninitializedObject(typeof(T));
            for (int i = 0; i < aMembers.Length; i += 2)
            {
                string name = (string)aMembers[i];
                Type type = typeof(T);
                while (type.GetField(name, kDeclared) == null && type.GetProperty(name, kDeclared) == null)
                {
                    type = type.BaseType;
                }
                if (type.GetField(name, kDeclared) != null)
                    type.GetField(name, kDeclared).SetValue(made, aMembers[i + 1]);
                else
                    type.GetProperty(name, kDeclared).SetValue(made, aMembers[i + 1]);
            }
            return (T)made;
        }

        private static MethodInfo Method(object aTarget, string aName)
        {
            Type type = aTarget.GetType();
            while (type.GetMethod(aName, kDeclared) == null)
            {
                type = type.BaseType;
            }
            return type.GetMethod(aName, kDeclared);
        }

        /// <summary>
        /// Joins a view model's handler to the project event of the same name, as its constructor does.
        /// </summary>
        private static void Join(object aViewModel, IAdvinstDataProvider aData, string aEvent)
        {
            EventInfo projectEvent = aData.AdvinstProject.GetType().GetEvent(aEvent);
            projectEvent.AddEventHandler(aData.AdvinstProject, Delegate.CreateDelegate(projectEvent.EventHandlerType, aViewModel, Method(aViewModel, aEvent)));
        }

        /// <summary>
        /// Writes dir/Setup.aip (a professional project with these elements) and dir/Setup.aiproj with
        /// these configurations, opens the project as Visual Studio does and the .aip's editor pane over
        /// its node as the pane's constructor joins them (less the WPF designer it makes).
        /// </summary>
        private static EditorPane OpenEditor(string aElements, out AdvInstProjectFileNode aAip, params string[] aConfigurations)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, "Setup.aip"), "<DOCUMENT Type=\"" + AdvInstConsts.ProjectName + "\" version=\"" + AdvInstConsts.VersionNumber +
                "\" ProjectType=\"ADVINST_LICENSE_TYPE_PROFESSIONAL\">\n" + aElements + "</DOCUMENT>\n");
            aAip = new VisualStudio().Open(ProjectNodeTests.WriteProject(dir, aConfigurations)).AdvInstFileNodes.Single();
            var pane = Made<EditorPane>("mFileNode", aAip);
            aAip.OnEditorOpen(pane);
            return pane;
        }

        private static void Save(EditorPane aPane)
        {
            string file;
            int cancelled;
            aPane.SaveDocData(VSSAVEFLAGS.VSSAVE_Save, out file, out cancelled);
        }

        private static XElement Saved(AdvInstProjectFileNode aAip, string aElement)
        {
            return XDocument.Load(aAip.Url).Root.Element(aElement);
        }

        [Fact]
        public void ProductDetailsAreSavedAndReloadedAndAVersionThatIsNotOneIsRefused()
        {
            using (new InstalledTool())
            {
                AdvInstProjectFileNode aip;
                var pane = OpenEditor("<PROPERTY Name=\"ProductName\" Value=\"App\" /><PROPERTY Name=\"ProductVersion\" Value=\"1.0.0\" />\n", out aip, "Msi");
                var details = Made<AIPProductDetails>("mDataProvider", aip);
                pane.LoadDocData(aip.Url);

                // The grid's row for the version; PropertyData's constructor listens to its owner through
                // PropertyChangedEventManager.AddHandler, which Mono's WindowsBase lacks.
                var version = Made<PropertyData>("mOwner", details, "mInfo", typeof(AIPProductDetails).GetProperty("ProductVersion"));
                version.Value = "one.two";
                Assert.Equal(new[] { AppResources.InvalidVersionFormat }, version.GetErrors("Value"));
                Assert.Equal("1.0.0", details.ProductVersion);

                version.Value = "2.1.0";
                details.ProductName = "Tool";
                details.CompanyName = "Maker";
                Save(pane);
                pane.ReloadDocData(0);

                Assert.False(version.HasErrors);
                Assert.Equal(new[] { "Tool", "2.1.0", "Maker" }, new[] { details.ProductName, details.ProductVersion, details.CompanyName });
            }
        }

        [Fact]
        public void BothBuildsAreListedWithNameAndTypeAndAnOutputFolderReachesTheProjectFile()
        {
            using (new InstalledTool())
            {
                AdvInstProjectFileNode aip;
                var pane = OpenEditor("<BUILD Id=\"Msi\" Name=\"Msi\" Type=\"" + AdvInstConsts.MSIBUILDTYPE + "\" />" +
                    "<BUILD Id=\"Store\" Name=\"Store\" Type=\"" + AdvInstConsts.UWPBUILDTYPE + "\" />\n", out aip, "Msi", "Store");
                // ProjectDesignerViewModel.BuildsUpdated lists a BuildViewModel for each build of a
                // supported type that this event hands it.
                List<BuildViewModel> builds = null;
                aip.AdvinstProject.AipBuildListUpdated += (s, e) => builds = e.Builds.Where(b => AdvInstConsts.SupportedBuildTypes.Contains(b.Type))
                    .Select(b => Made<BuildViewModel>("mDataProvider", aip, "Object", b)).ToList();
                pane.LoadDocData(aip.Url);

                Assert.Equal(new[] { "Msi", "Store" }, builds.Select(b => b.Name));
                Assert.Equal(new[] { AdvInstConsts.MSIBUILDTYPE, AdvInstConsts.UWPBUILDTYPE }, builds.Select(b => b.Type));

                var installPars = Made<AIPBuildInstallPars>("mDataProvider", aip, "Object", builds[0].Object);
                installPars.OutputDir = "Out";
                Assert.True(pane.Modified);
                ((AdvInstProjectNode)aip.Parent).Save(null, 1, 0);
                var saved = ProjectRootElement.Open(Path.ChangeExtension(aip.Url, ".aiproj"), new Microsoft.Build.Evaluation.ProjectCollection());
                // The page sets the folder for no configuration in particular: the builds' and All take it.
                Assert.Equal(new[] { "Out", "Out", "Out" }, saved.Properties.Where(p => p.Name == "OutputPath").Select(p => p.Value));

                // Deleting a build is a change of the document.
                Save(pane);
                aip.AdvinstProject.DeleteBuild("Store");
                Assert.True(pane.Modified);
            }
        }

        [Fact]
        public void FilesAndAnIniFileAreListedForTheirBuild()
        {
            using (new InstalledTool())
            {
                AdvInstProjectFileNode aip;
                var pane = OpenEditor("<BUILD Id=\"Msi\" Name=\"Msi\" Type=\"0\" /><BUILD Id=\"Store\" Name=\"Store\" Type=\"0\" />\n" +
                    "<FILE Id=\"app.exe\" Name=\"app.exe\" SourcePath=\"C:\\App\\app.exe\" ProjectPath=\"APPDIR\\app.exe\" />\n" +
                    "<FILE Id=\"store.txt\" Name=\"store.txt\" SourcePath=\"C:\\App\\store.txt\" ProjectPath=\"APPDIR\\store.txt\" Builds=\"Store\" />\n" +
                    "<INI_FILE Id=\"app.ini\" Name=\"app.ini\" ProjectPath=\"APPDIR\\app.ini\" Builds=\"Msi\" />\n", out aip, "Msi", "Store");
                var msi = aip.AdvinstProject.ProjectObject.Builds.First();
                var files = Made<FilesAndFoldersViewModel>("mDataProvider", aip, "Object", msi, "DirectoryMembers", new List<DirectoryMember>());
                // OnFilesUpdated, joined by the constructor, lists the build's members (RefreshDirMembers)
                // and then lays out the folder tree and the list's view through CollectionViewSource (WPF).
                aip.AdvinstProject.FilesUpdated += (s, e) => Method(files, "RefreshDirMembers").Invoke(files, new object[] { e.Project });
                pane.LoadDocData(aip.Url);

                Assert.Equal(new[] { "INI Files app.ini APPDIR\\app.ini", "Files app.exe APPDIR\\app.exe" },
                    files.DirectoryMembers.Select(m => m.Category + " " + m.Name + " " + m.ProjectPath));
            }
        }

        [Fact]
        public void SigningStaysOnAfterOpenAndSaveAzureFieldsComeBackAndTheStoreWithoutCertificateIsRefused()
        {
            using (new InstalledTool())
            {
                AdvInstProjectFileNode aip;
                var pane = OpenEditor("<DIGITAL_SIGNATURE EnableSigning=\"true\" CertificateSource=\"certsrcUsrSelStore\">" +
                    "<STORE_CERTIFICATE Thumbprint=\"A1B2\" Subject=\"CN=Maker\" /></DIGITAL_SIGNATURE>\n", out aip, "DefaultBuild");
                var signing = new DigiSignViewModel(aip);
                pane.LoadDocData(aip.Url);
                Save(pane);

                Assert.True(signing.IsEnabled);
                Assert.Equal("true", (string)Saved(aip, "DIGITAL_SIGNATURE").Attribute("EnableSigning"));
                Assert.Equal("A1B2", (string)Saved(aip, "DIGITAL_SIGNATURE").Element("STORE_CERTIFICATE").Attribute("Thumbprint"));

                // The source's radio buttons: choosing one clears the others.
                signing.IsFromStore = false;
                signing.IsFromAzure = true;
                signing.TenantId = "tenant";
                signing.AppId = "app";
                signing.VaultName = "vault";
                signing.CertificateName = "cert";
                signing.CertificateVersion = "7";
                Save(pane);
                signing.Dispose();
                signing = new DigiSignViewModel(aip);
                pane.ReloadDocData(0);

                Assert.True(signing.IsFromAzure);
                Assert.False(signing.IsFromStore);
                Assert.Equal(new[] { "tenant", "app", "vault", "cert", "7" },
                    new[] { signing.TenantId, signing.AppId, signing.VaultName, signing.CertificateName, signing.CertificateVersion });

                signing.IsFromAzure = false;
                signing.IsFromStore = true;
                Assert.Null(signing.SelectedCertificate);
                Assert.Equal("No certificate selected", Assert.Throws<Exception>(() => Save(pane)).Message);
                Assert.Equal(CertificateSource.certsrcAzure.ToString(), (string)Saved(aip, "DIGITAL_SIGNATURE").Attribute("CertificateSource"));
            }
        }

        [Fact]
        public void DialogsAndTheBuildsLaunchConditionsAreListed()
        {
            using (new InstalledTool())
            {
                AdvInstProjectFileNode aip;
                var pane = OpenEditor("<BUILD Id=\"Msi\" Name=\"Msi\" Type=\"0\"><OS_CONDITION>Windows 10</OS_CONDITION>" +
                    "<SOFTWARE_CONDITION>.NET Framework 4.8</SOFTWARE_CONDITION></BUILD>\n" +
                    "<DIALOGS Name=\"FirstInstall\"><DIALOG>WelcomeDlg</DIALOG><DIALOG>FolderDlg</DIALOG></DIALOGS>\n" +
                    "<DIALOGS Name=\"Maintenance\"><DIALOG>MaintenanceTypeDlg</DIALOG></DIALOGS>\n", out aip, "Msi");
                var designer = Made<ProjectDesignerViewModel>("mDataProvider", aip);
                Join(designer, aip, "DialogsUpdated");
                // The build's pages, which it disposes with itself.
                var build = Made<BuildViewModel>("mDataProvider", aip, "Object", aip.AdvinstProject.ProjectObject.Builds.Single(),
                    "Uwp", Made<UwpViewModel>("mDataProvider", aip, "mTargetPlatforms", new List<TargetPlatformViewModel>()),
                    "InstallParameters", Made<AIPBuildInstallPars>("mDataProvider", aip), "FilesAndFolders", Made<FilesAndFoldersViewModel>("mDataProvider", aip));
                Join(build, aip, "LaunchConditionsUpdated");
                pane.LoadDocData(aip.Url);

                Assert.Equal(new[] { "FirstInstall: WelcomeDlg FolderDlg", "Maintenance: MaintenanceTypeDlg" },
                    designer.Dialogs.Select(d => d.Name + ": " + string.Join(" ", d.Dialogs)));
                Assert.Equal(new[] { "Windows 10" }, build.OSLaunchConditions);
                Assert.Equal(new[] { ".NET Framework 4.8" }, build.SoftLaunchConditions);

                // A disposed build's page hears no more of the project.
                build.Dispose();
                File.WriteAllText(aip.Url, File.ReadAllText(aip.Url).Replace("Windows 10", "Windows 11"));
                pane.LoadDocData(aip.Url);
                Assert.Equal(new[] { "Windows 10" }, build.OSLaunchConditions);
            }
        }
    }
}
