using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class ImporterTests
    {
        [Fact]
        public void ImportCreatesAnInstallerProjectBesideTheSolutionThatRecordsItsSource()
        {
            var solutionDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(solutionDir + "Setup_advinst\\");
            var source = Path.Combine(solutionDir, "Setup", "Setup.vdproj");
            var sourceGuid = Guid.NewGuid();
            var site = new FakeSite();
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
                        Assert.Equal("Advanced Installer Project|AIProject", a[0]);
                        importedFile = importer.IsCreateNewAdvInstProj() ? importer.GetCurrentFile() : null;
                        createdName = (string)a[2];
                        created = ProjectNodeTests.NewFromTemplate(((string)a[1]).Replace('\\', Path.DirectorySeparatorChar), createdName);
                        return null;
                    } },
                { "get_Projects", a => Fake.Of<Projects>(new Dictionary<string, Func<object[], object>>
                    { { "GetEnumerator", b => new[] { createdProject }.GetEnumerator() } }) }
            });
            site.Add(typeof(DTE), Fake.Of<DTE>(new Dictionary<string, Func<object[], object>> { { "get_Solution", a => solution } }))
                .Add(typeof(SVsSolution), Fake.Of<IVsSolution>(new Dictionary<string, Func<object[], object>>
                {
                    { "GetSolutionInfo", a => { a[0] = solutionDir; return 0; } },
                    { "GetProjectOfUniqueName", a => { a[1] = created; return 0; } }
                }));
            // The package's part: it offers the importer as a service.
            site.Add(typeof(SAdvInstImporter), new AdvInstImporter(site));
            importer = (IAdvInstImporter)site.GetService(typeof(SAdvInstImporter));

            importer.ImportProjectFile(source, "Setup", sourceGuid, true, string.Empty, string.Empty, false);

            Assert.Equal(source, importedFile);
            Assert.Equal("Setup_advinst1", createdName);
            Assert.Equal(sourceGuid.ToString("B"), created.GetProjectProperty(AdvInstImporter.kImportedProjectPropertyName));
            Assert.False(importer.IsCreateNewAdvInstProj());
        }
    }
}
