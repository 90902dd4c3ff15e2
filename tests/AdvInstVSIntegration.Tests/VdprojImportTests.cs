/*
 * Runs the .vdproj importer against solution services built with Fake.Of. Three setup projects
 * stay unloaded in the solution, and one of them, Old, is already linked to an installer project.
 * The solution's template handler creates real installer projects through the host. The importer's
 * two non-public steps are called by reflection: detection of unimported setup projects, then
 * import. Each new project must carry its setup project's GUID and an .aip holding the product
 * details and file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Advinst.Interop;
using AdvInstHost;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class VdprojImportTests
    {
        /// <summary>
        /// The kind reported by the automation objects of the unloaded setup projects.
        /// </summary>
        private const string kUnmodeledKind = "{67294A52-A4F0-11D2-AA88-00C04F688DDE}";

        /// <summary>
        /// What Visual Studio keeps for an unloaded project: its file, its name and its project GUID.
        /// </summary>
        private static IVsHierarchy Unloaded(string aFile, Guid aGuid)
        {
            // Each handler gets the call's arguments as an array and sets out parameters by index:
            // GetCanonicalName writes the file to index 1, and GetGuidProperty writes the GUID to
            // index 2.
            return Fake.Of<IVsHierarchy>(new Dictionary<string, Func<object[], object>>
            {
                { "GetCanonicalName", a => { a[1] = aFile; return VSConstants.S_OK; } },
                { "GetProperty", a => { a[2] = (int)a[1] == (int)__VSHPROPID.VSHPROPID_Name ? Path.GetFileNameWithoutExtension(aFile) : null;
                    return a[2] == null ? VSConstants.DISP_E_MEMBERNOTFOUND : VSConstants.S_OK; } },
                { "GetGuidProperty", a => { a[2] = aGuid; return VSConstants.S_OK; } }
            });
        }

        private static IEnumHierarchies EnumOf(IEnumerable<IVsHierarchy> aProjects)
        {
            // The list is copied when EnumOf is called, so projects added later are not
            // enumerated.
            IEnumerator<IVsHierarchy> projects = aProjects.ToList().GetEnumerator();
            return Fake.Of<IEnumHierarchies>(new Dictionary<string, Func<object[], object>>
            {
                { "Next", a => { a[2] = projects.MoveNext() ? 1u : 0u; ((IVsHierarchy[])a[1])[0] = projects.Current; return (uint)a[2] == 1 ? VSConstants.S_OK : VSConstants.S_FALSE; } }
            });
        }

        /// <summary>
        /// A setup project with its product details and one file.
        /// </summary>
        private static string WriteVdproj(string aFile, string aProductName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(aFile));
            // SourcePath is relative to the .vdproj's folder, so from solutionDir\Setup1 it
            // resolves to solutionDir\App\bin\App.exe, as asserted below.
            File.WriteAllText(aFile, "\"DeployProject\"\n{\n\"Deployable\"\n{\n\"File\"\n{\n\"{1FB2D0AE-D3B9-43D4-B9DD-F88EC61E35DE}:_0A1\"\n{\n"
                + "\"SourcePath\" = \"8:..\\\\App\\\\bin\\\\App.exe\"\n\"TargetName\" = \"8:App.exe\"\n}\n}\n\"Product\"\n{\n"
                + "\"ProductName\" = \"8:" + aProductName + "\"\n\"ProductVersion\" = \"8:2.1.0\"\n\"Manufacturer\" = \"8:Contoso\"\n}\n}\n}\n");
            return aFile;
        }

        [Fact]
        public void OnSolutionOpenEachUnloadedSetupProjectNotYetImportedBecomesAnInstallerProjectLinkedToItAndHoldingItsContents()
        {
            // The trailing separator matches the form in which GetSolutionInfo hands the folder to
            // the importer.
            var solutionDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName + Path.DirectorySeparatorChar;
            var guids = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            // Each setup project gets its own folder; for example Setup1 is written to
            // Setup1\Setup1.vdproj with product name "Setup1 Product".
            var files = new[] { "Setup1", "Setup2", "Old" }.Select(n => WriteVdproj(Path.Combine(solutionDir, n, n + ".vdproj"), n + " Product")).ToArray();
            // guids[i] belongs to files[i], so Old gets guids[2].
            var unloaded = files.Select((f, i) => Unloaded(f, guids[i])).ToList();
            var installerProjects = new List<AdvInstProjectNode>();
            // Starts null because the AddFromTemplate handler captures host before it is assigned.
            // The lambda reads it only when called, after host is set below.
            VisualStudio host = null;

            // Visual Studio's part: the setup projects stay unloaded, listed as unmodeled beside a C# project;
            // the solution creates a project from its template and knows projects by their file.
            var automation = unloaded.Select(h => Fake.Of<Project>(new Dictionary<string, Func<object[], object>> { { "get_Kind", a => kUnmodeledKind } }))
                .Concat(new[] { Fake.Of<Project>(new Dictionary<string, Func<object[], object>>
                    { { "get_Kind", a => "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" }, { "get_Name", a => "App" }, { "get_UniqueName", a => "App\\App.csproj" } }) });
            // The template path is returned as its two arguments joined by "|". AddFromTemplate
            // takes the destination from a[1] and the name from a[2], creates the project through
            // the host and appends it. Projects enumerates the unloaded setups, the C# project,
            // then the installer projects present at that moment.
            var solution = Fake.Of<Solution>(new Dictionary<string, Func<object[], object>>
            {
                { "GetProjectTemplate", a => a[0] + "|" + a[1] },
                { "AddFromTemplate", a => { installerProjects.Add(host.Create(((string)a[1]).Replace('\\', Path.DirectorySeparatorChar), (string)a[2])); return null; } },
                { "get_Projects", a => Fake.Of<Projects>(new Dictionary<string, Func<object[], object>>
                    { { "GetEnumerator", b => automation.Concat(installerProjects.Select(p => (Project)p.GetAutomationObject())).GetEnumerator() } }) }
            });
            // GetProjectEnum returns the unloaded list only for EPF_UNLOADEDINSOLUTION, and the
            // installer projects otherwise. GUID and unique name are read back from the hierarchy
            // itself. GetProjectOfUniqueName matches on Url, and Single throws unless exactly one
            // project matches.
            host = new VisualStudio(Fake.Of<IVsSolution>(new Dictionary<string, Func<object[], object>>
                {
                    { "GetSolutionInfo", a => { a[0] = solutionDir; return VSConstants.S_OK; } },
                    { "GetProjectEnum", a => { a[2] = EnumOf((uint)a[0] == (uint)__VSENUMPROJFLAGS.EPF_UNLOADEDINSOLUTION ? unloaded : installerProjects.Cast<IVsHierarchy>()); return VSConstants.S_OK; } },
                    { "GetGuidOfProject", a => { Guid g; var hr = ((IVsHierarchy)a[0]).GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out g); a[1] = g; return hr; } },
                    { "GetUniqueNameOfProject", a => { string n; var hr = ((IVsHierarchy)a[0]).GetCanonicalName(VSConstants.VSITEMID_ROOT, out n); a[1] = n; return hr; } },
                    { "GetProjectOfUniqueName", a => { a[1] = installerProjects.Single(p => p.Url == (string)a[0]); return VSConstants.S_OK; } }
                }), Fake.Of<DTE>(new Dictionary<string, Func<object[], object>> { { "get_Solution", a => solution } }));

            using (new InstalledTool())
            {
                // Old.vdproj was imported before: its installer project is in the solution, linked to it.
                var old = host.Create(Path.Combine(solutionDir, "Old_advinst"), "Old_advinst");
                // The GUID in "B" form, with braces, under the imported-project property is what
                // links Old to its setup project.
                old.SetProjectProperty(AdvInstImporter.kImportedProjectPropertyName, guids[2].ToString("B"));
                // Added before the importer runs, so detection sees Old as already imported.
                installerProjects.Add(old);

                // What OnAfterOpenSolution's Import does once the user agrees (the prompt is WPF, which Mono lacks).
                var importer = new AdvInstVdprojImporter(host.Package);
                // The one-element array receives DetectVdProjects' out parameter, which
                // MethodInfo.Invoke copies back into it. The same array then serves as
                // ImportProjects' argument.
                var detected = new object[1];
                Invoke(importer, "DetectVdProjects", detected);
                // Only Setup1 and Setup2 are detected; Old is excluded because an installer
                // project already holds its GUID.
                Assert.Equal(unloaded.Take(2), (List<IVsHierarchy>)detected[0]);
                Invoke(importer, "ImportProjects", detected);

                // New projects are named after their setup project plus "_advinst" and are
                // appended after Old in import order.
                Assert.Equal(new[] { "Old_advinst", "Setup1_advinst", "Setup2_advinst" }, installerProjects.Select(p => p.Caption));
                for (int i = 0; i < 2; i++)
                {
                    var created = installerProjects[i + 1];
                    Assert.Equal(guids[i].ToString("B"), created.GetProjectProperty(AdvInstImporter.kImportedProjectPropertyName));
                    var aip = new AdvinstProject();
                    // The .aip sits beside the .aiproj under the same base name.
                    aip.LoadFromFile(Path.ChangeExtension(created.Url, ".aip"));
                    Assert.Equal(new[] { "Setup" + (i + 1) + " Product", "2.1.0", "Contoso" }, new[] { "ProductName", "ProductVersion", "Manufacturer" }.Select(aip.GetProperty));
                    var file = Assert.Single(aip.Files);
                    Assert.Equal(Path.Combine(solutionDir, "App", "bin", "App.exe"), file.SourcePath);
                    // The file's target name is placed under APPDIR.
                    Assert.Equal("APPDIR\\App.exe", file.ProjectPath);
                }
            }
        }

        private static void Invoke(AdvInstVdprojImporter aImporter, string aMethod, object[] aArgs)
        {
            // Looks up a non-public instance method by name and requires it to return S_OK. If the
            // name is not found, GetMethod returns null and the call throws.
            Assert.Equal(VSConstants.S_OK, typeof(AdvInstVdprojImporter).GetMethod(aMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(aImporter, aArgs));
        }
    }
}
