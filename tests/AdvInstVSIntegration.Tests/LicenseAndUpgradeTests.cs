/*
 * Checks licence-type parsing and the .aiproj upgrade. The upgrade runs twice on a file with an
 * old import, and the result is read back through MSBuild's construction API. It is then run on a
 * copy whose imports are already current but which lacks a Build target.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Build.Construction;
using Selbedex.AdvInstVSIntegration;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class LicenseAndUpgradeTests
    {
        [Fact]
        public void ProjectTypeStringsMapToLicenseTypes()
        {
            // "professional" maps to PRO and the empty string to NOLICENSE; an unknown string must
            // throw exactly Exception, since Assert.Throws does not accept subclasses.
            Assert.Equal(AdvinstLicenseUtil.LicenseType.PRO, AdvinstLicenseUtil.GetProjectTypeFromString("professional"));
            Assert.Equal(AdvinstLicenseUtil.LicenseType.NOLICENSE, AdvinstLicenseUtil.GetProjectTypeFromString(""));
            Assert.Throws<Exception>(() => AdvinstLicenseUtil.GetProjectTypeFromString("free"));
        }

        [Fact]
        public void UpgradeAddsPlaceholderTargetsAndTheTwoImports()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var file = Path.Combine(dir, "Old.aiproj");
            File.WriteAllText(file, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <Import Project=\"$(MSBuildExtensionsPath)\\Old\\Old.targets\" />\n</Project>\n");

            // Running the upgrade twice checks that it adds no duplicates: the result still has
            // four targets and two imports.
            new AdvInstProjectUpgrade(file, null).UpgradeProject();
            new AdvInstProjectUpgrade(file, null).UpgradeProject();

            var root = ProjectRootElement.Open(file, new Microsoft.Build.Evaluation.ProjectCollection());
            // The Old.targets import is gone, replaced by the two imports checked below.
            Assert.Equal(new[] { "Build", "Rebuild", "Clean", "ResolveAssemblyReferences" }, root.Targets.Select(t => t.Name));
            // The placeholder Build target holds an Error task.
            Assert.Contains(root.Targets.First().Tasks, t => t.Name == "Error");
            Assert.Equal(new[] { "$(AdvancedInstallerMSBuildTargets)\\AdvInstExtTasks.Targets",
                "$(MSBuildExtensionsPath32)\\Selbedex\\" + AdvInstConsts.ProjectName + "\\AdvInstExtTasks.Targets" }, root.Imports.Select(i => i.Project));

            // Imports that need no upgrade: the targets are saved all the same.
            var upToDate = Path.Combine(dir, "UpToDate.aiproj");
            // Renaming Build to Old keeps the current imports but removes the Build target, so the
            // upgrade has to add it again.
            File.WriteAllText(upToDate, File.ReadAllText(file).Replace("<Target Name=\"Build\">", "<Target Name=\"Old\">"));
            new AdvInstProjectUpgrade(upToDate, null).UpgradeProject();
            Assert.Contains(ProjectRootElement.Open(upToDate, new Microsoft.Build.Evaluation.ProjectCollection()).Targets, t => t.Name == "Build");
        }
    }
}
