/*
 * Runs the importer end to end against fakes of Visual Studio's solution objects while the tool is
 * not installed. The package hands out the importer as a service. ImportProjectFile then asks the
 * solution for the installer template and calls AddFromTemplate, whose fake builds a real project
 * node through the host. The fake IVsSolution reports the temp solution folder and returns that
 * node by unique name, so the importer can write the source GUID into it. State read inside
 * AddFromTemplate shows the importer's flags in the middle of the import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using AdvInstHost;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class ImporterTests : IDisposable
    {
        // The tool is not installed: the machine has Windows' uninstall key, which the install watcher reads.
        private readonly InstalledTool mNoTool = new InstalledTool(false);

        public void Dispose()
        {
            mNoTool.Dispose();
        }

        [Fact]
        public void ImportCreatesAnInstallerProjectBesideTheSolutionThatRecordsItsSource()
        {
            // A fresh temp folder with a trailing separator serves as the solution folder, so the
            // names joined to it below need no separator of their own.
            var solutionDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName + Path.DirectorySeparatorChar;
            // Setup_advinst already exists, so the test expects the importer to choose the
            // numbered name Setup_advinst1 instead.
            Directory.CreateDirectory(solutionDir + "Setup_advinst\\");
            var source = Path.Combine(solutionDir, "Setup", "Setup.vdproj");
            var sourceGuid = Guid.NewGuid();
            VisualStudio host = null;
            IAdvInstImporter importer = null;
            AdvInstProjectNode created = null;
            string createdName = null, importedFile = null;

            // Visual Studio's part: the solution creates the project from its template, then lists it.
            var createdProject = Fake.Of<Project>(new Dictionary<string, Func<object[], object>> { { "get_Name", a => createdName } });
            var solution = Fake.Of<Solution>(new Dictionary<string, Func<object[], object>>
            {
                { "GetProjectTemplate", a => a[0] + "|" + a[1] },
                { "AddFromTemplate", a =>
                    {
                        // The fake GetProjectTemplate joins its two arguments with a bar, so this
                        // checks which template name and language the importer asked for.
                        Assert.Equal(AdvInstConsts.ProjectName + " Project|" + AdvInstConsts.LanguageName, a[0]);
                        // Captured while the project is being created, to show that the flag is
                        // set and the current file is the source in the middle of the import; the
                        // last assertion shows the flag cleared afterwards.
                        importedFile = importer.IsCreateNewAdvInstProj() ? importer.GetCurrentFile() : null;
                        createdName = (string)a[2];
                        // The location arrives with backslashes, so it is converted for the
                        // running OS before a real node is created there.
                        created = host.Create(((string)a[1]).Replace('\\', Path.DirectorySeparatorChar), createdName);
                        return null;
                    } },
                { "get_Projects", a => Fake.Of<Projects>(new Dictionary<string, Func<object[], object>>
                    { { "GetEnumerator", b => new[] { createdProject }.GetEnumerator() } }) }
            });
            // The fake solution reports the solution folder through GetSolutionInfo's first out
            // argument and returns the created node for any unique name.
            host = new VisualStudio(Fake.Of<IVsSolution>(new Dictionary<string, Func<object[], object>>
                {
                    { "GetSolutionInfo", a => { a[0] = solutionDir; return 0; } },
                    { "GetProjectOfUniqueName", a => { a[1] = created; return 0; } }
                }), Fake.Of<DTE>(new Dictionary<string, Func<object[], object>> { { "get_Solution", a => solution } }));
            // The package offers the importer as a service.
            importer = (IAdvInstImporter)((IServiceProvider)host.Package).GetService(typeof(SAdvInstImporter));

            importer.ImportProjectFile(source, "Setup", sourceGuid, true, string.Empty, string.Empty, false);

            Assert.Equal(source, importedFile);
            Assert.Equal("Setup_advinst1", createdName);
            // The source GUID is stored in braced B format under the imported-project property.
            Assert.Equal(sourceGuid.ToString("B"), created.GetProjectProperty(AdvInstImporter.kImportedProjectPropertyName));
            Assert.False(importer.IsCreateNewAdvInstProj());
        }
    }
}
