/*
 * Tests how the integration handles licensing and WiX conversion, each inside a using block over
 * InstalledTool: a UWP view model over an unlicensed tool, acquiring a floating licence, and
 * converting a .wixproj into a new project. The Visual Studio host gets fakes that answer
 * automation calls by member name from an Answers map. Product code is then driven directly
 * wherever its WPF parts cannot be built. Where a message box would appear, the test expects a
 * FileNotFoundException whose stack trace names the notification helper, and then checks that
 * nothing was changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Advinst.Interop;
using AdvInstHost;
using EnvDTE;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.Uwp;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Xunit;
using Answers = System.Collections.Generic.Dictionary<string, System.Func<object[], object>>;

namespace AdvInstVSIntegration.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Builds a fake Solution whose AddFromTemplate runs the given callback, or returns null
        /// without one. Its Projects yield one project, made by calling aProject at enumeration
        /// time, so a project node assigned after the host exists is still seen.
        /// </summary>
        private static Solution SolutionOf(Func<Project> aProject, Func<object[], object> aAddFromTemplate = null)
        {
            return Fake.Of<Solution>(new Answers
            {
                { "AddFromTemplate", aAddFromTemplate ?? (a => null) },
                { "get_Projects", a => Fake.Of<Projects>(new Answers { { "GetEnumerator", b => new[] { aProject() }.GetEnumerator() } }) }
            });
        }

        [Fact]
        public void UwpViewOfAnUnlicensedToolHasNoLicenceAndAddsNoUwpBuild()
        {
            using (new InstalledTool())
            {
                // Creates a project from the UwpProject.aiproj template in a fresh "Store" folder;
                // Single also checks that it holds exactly one .aip node.
                var aip = new VisualStudio().Create(Path.Combine(JobTests.NewFolder(), "Store"), "Store", Path.Combine("Uwp", "UwpProject.aiproj")).AdvInstFileNodes.Single();
                // The designer's ProjectDesignerViewModel makes a BuildViewModel per build, which makes the
                // UwpViewModel; their property-grid base needs WPF (CollectionViewSource) in its constructor,
                // which Mono lacks. Followed through the code instead: the UWP view model is given what its
                // constructors give the members under test, the .aip node and the tool's core object.
                var uwp = (UwpViewModel)FormatterServices.GetUninitializedObject(typeof(UwpViewModel));
                // The field is looked up on the base type AdvinstDataViewModel, because GetField
                // with NonPublic does not find a base class's private fields through the derived
                // type.
                typeof(AdvinstDataViewModel).GetField("mDataProvider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(uwp, aip);
                typeof(UwpViewModel).GetField("mAdvinstCore", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(uwp, new AdvinstCoreClass());

                // With the view model set up this way, it reports no licence and will not offer a
                // UWP build.
                Assert.False(uwp.HasLicense);
                Assert.False(uwp.CanAddUwpBuild);
                // The refusal is a message box (UiNotificationHelper.ShowInfo), which needs WPF: here it ends
                // the command where Visual Studio shows it.
                var error = Assert.Throws<FileNotFoundException>(() => uwp.AddUwpCmd.Execute(null));
                Assert.Contains("UiNotificationHelper.ShowInfo", error.StackTrace);
                // The project still has only its one build, so the refused command added no UWP
                // build.
                Assert.Single(aip.AdvinstProject.ProjectObject.Builds);
            }
        }

        [Fact]
        public void InFloatingLicenceModeAcquiringTheLicenceGetsNoProjectObject()
        {
            // The original ProgramData value is kept so the finally block can restore it for other
            // tests.
            var programData = Environment.GetEnvironmentVariable("ProgramData");
            // Points ProgramData at a fresh folder, so the Settings.ais written below is the only
            // one the tool's settings path resolves to.
            Environment.SetEnvironmentVariable("ProgramData", JobTests.NewFolder());
            var settings = Environment.ExpandEnvironmentVariables(@"%ProgramData%\Selbedex\" + AdvInstConsts.ProjectName + @"\Settings.ais");
            File.WriteAllText(settings, "[Settings]\nLicense Registration Mode = 2\n");
            var dir = JobTests.NewFolder();
            // Writes an MSI-type Setup.aip for the project written below, so the project has one
            // .aip node.
            ReadyStateTests.WriteAip(Path.Combine(dir, "Setup.aip"), "Msi", AdvInstConsts.MSIBUILDTYPE);
            try
            {
                using (new InstalledTool())
                {
                    // Declared before the host so the fakes can capture it; GetProjectOfUniqueName
                    // puts it into the out argument a[1] and returns 0, the success code.
                    AdvInstProjectNode node = null;
                    var host = new VisualStudio(Fake.Of<IVsSolution>(new Answers { { "GetProjectOfUniqueName", a => { a[1] = node; return 0; } } }),
                        Fake.Of<DTE>(new Answers { { "get_Solution", a => SolutionOf(() => (Project)node.GetAutomationObject()) } }));
                    // Open assigns node, so every later fake call sees the opened project instead
                    // of null.
                    node = host.Open(ProjectNodeTests.WriteProject(dir, "Msi"));
                    IAdvinstDataProvider aip = node.AdvInstFileNodes.Single();
                    // The floating-licence mode written to Settings.ais shows up as the .aip
                    // node's state.
                    Assert.Equal(AIPathFromRegistry.AdvinstState.FloatingLicense, aip.AdvinstState);

                    // The state setter catches the refusal and shows it in a message box
                    // (UiNotificationHelper.ShowError), which needs WPF: here the call ends there. Followed
                    // through the code: in Visual Studio the setter then sets FloatingLicense back, so
                    // HasFloatingLicenseAcquired stays false.
                    var error = Assert.Throws<FileNotFoundException>(() => aip.AcquireLicense());
                    Assert.Contains("UiNotificationHelper.ShowError", error.StackTrace);
                    // With the licence refused, no project object was loaded.
                    Assert.Null(aip.AdvinstProject);
                }
            }
            finally
            {
                File.Delete(settings);
                Environment.SetEnvironmentVariable("ProgramData", programData);
                // AdvinstSolutionState is static, so it is put back to NotInstalled to keep the
                // floating state out of later tests.
                AdvInstVSIntegrationPackage.AdvinstSolutionState = AIPathFromRegistry.AdvinstState.NotInstalled;
            }
        }

        [Fact]
        public void ConvertedWixProjectGetsAnAipOfItsWxsAndPassesOverItsOtherFiles()
        {
            // The trailing separator is part of the directory that GetSolutionInfo reports to the
            // converter.
            var solutionDir = JobTests.NewFolder() + Path.DirectorySeparatorChar;
            var wixDir = Directory.CreateDirectory(Path.Combine(solutionDir, "Setup")).FullName;
            var files = new[] { Path.Combine(wixDir, "Product.wxs"), Path.Combine(wixDir, "License.rtf") };
            // A minimal WiX source: product Demo at version 2.1.0, with one component file App.exe
            // given relative to the .wxs.
            File.WriteAllText(files[0], "<Wix xmlns=\"http://schemas.microsoft.com/wix/2006/wi\"><Product Id=\"*\" Name=\"Demo\" Version=\"2.1.0\" Manufacturer=\"Acme\">"
                + "<Directory Id=\"TARGETDIR\"><Component><File Source=\"App.exe\" /></Component></Directory></Product></Wix>");
            File.WriteAllText(files[1], @"{\rtf1 Licence}");
            using (new InstalledTool())
            {
                // These are assigned later and captured by the AddFromTemplate callback, which
                // runs inside Convert.
                VisualStudio host = null;
                AdvInstProjectNode created = null;
                string createdName = null;
                // Visual Studio's part: the solution creates the new project from its template, then lists it.
                var solution = SolutionOf(() => Fake.Of<Project>(new Answers { { "get_Name", a => createdName } }), a =>
                {
                    // AddFromTemplate gets the destination path as a[1] and the project name as
                    // a[2]; backslashes are turned into the platform separator so Create works off
                    // Windows.
                    createdName = (string)a[2];
                    created = host.Create(((string)a[1]).Replace('\\', Path.DirectorySeparatorChar), createdName);
                    return null;
                });
                // GetSolutionInfo reports the solution directory through out argument a[0].
                host = new VisualStudio(Fake.Of<IVsSolution>(new Answers { { "GetSolutionInfo", a => { a[0] = solutionDir; return 0; } } }),
                    Fake.Of<DTE>(new Answers { { "get_Solution", a => solution } }));
                // The .wixproj as its project system shows it: its name and its two files.
                var items = files.Select(f => Fake.Of<ProjectItem>(new Answers
                {
                    { "get_Kind", a => EnvDTE.Constants.vsProjectItemKindPhysicalFile },
                    { "get_FileCount", a => (short)1 },
                    { "get_FileNames", a => f }
                })).ToArray();
                var wixproj = Fake.Of<IVsHierarchy>(new Answers { { "GetProperty", a =>
                    {
                        // VSHPROPID_Name is answered with "Setup"; any other property gets a fake
                        // Project whose ProjectItems enumerate the two physical files.
                        a[2] = (int)a[1] == (int)__VSHPROPID.VSHPROPID_Name ? "Setup" : (object)Fake.Of<Project>(new Answers
                            { { "get_ProjectItems", b => Fake.Of<ProjectItems>(new Answers { { "GetEnumerator", c => items.GetEnumerator() } }) } });
                        return 0;
                    } } });

                // The convert command's WiX converter, made over the package as the command makes it.
                var converter = Activator.CreateInstance(typeof(AdvInstConvertCmd).Assembly.GetType(typeof(AdvInstConvertCmd).Namespace + ".AdvInstWixprojImporter"), host.Package);
                converter.GetType().GetMethod("Convert").Invoke(converter, new object[] { wixproj });

                IAdvinstDataProvider aip = created.AdvInstFileNodes.Single();
                // Reloads the .aip so the project object reflects what the conversion wrote.
                aip.ReloadData();
                var project = aip.AdvinstProject.ProjectObject;
                Assert.Equal("Demo", project.GetProperty("ProductName"));
                Assert.Equal("2.1.0", project.GetProperty("ProductVersion"));
                // Only App.exe, resolved against the .wxs folder, becomes a project file;
                // License.rtf is passed over.
                Assert.Equal(new[] { Path.Combine(wixDir, "App.exe") }, project.Files.Select(f => f.SourcePath));
            }
        }
    }
}
