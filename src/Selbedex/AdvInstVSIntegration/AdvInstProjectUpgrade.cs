/*
 * Brings an installer project file to the expected MSBuild layout: it adds Build and Rebuild
 * targets that raise a build error, adds empty Clean and ResolveAssemblyReferences targets where
 * missing, and rewrites the imports to a fixed pair. Every step reopens the file through
 * ProjectRootElement.Open and saves its own edits, so the order in UpgradeProject is the order the
 * file is written. The check methods log and swallow exceptions; ShouldAddTarget then answers yes,
 * while ShouldUpgradeProjectImports answers no.
 */
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Microsoft.Build.Construction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selbedex.AdvInstVSIntegration 
{
    public class AdvInstProjectUpgrade
    {
        private string mProjectFile;
        private IServiceProvider mServiceProvider;

        /// <summary>
        /// Imported only when the AdvancedInstallerMSBuildTargets property is empty and this file
        /// exists; the custom import requires the property to be non-empty, so the two conditions
        /// never both hold.
        /// </summary>
        private static string kMsBuildImportPath = "$(MSBuildExtensionsPath32)\\Selbedex\\Advanced Installer\\AdvInstExtTasks.Targets";
        private static string kMsBuildImportPathCondition = "('$(AdvancedInstallerMSBuildTargets)' == '') And (Exists('$(MSBuildExtensionsPath32)\\Selbedex\\Advanced Installer\\AdvInstExtTasks.Targets'))";

        private static string kCustomImportPath = "$(AdvancedInstallerMSBuildTargets)\\AdvInstExtTasks.Targets";
        private static string kCustomImportPathCondition = "'$(AdvancedInstallerMSBuildTargets)' != ''";

        private static string kBuildTargetErrorText = "This project requires Advanced Installer tool. Please download it from https://vendor.example/download.html";

        public AdvInstProjectUpgrade(string aProjectFile, IServiceProvider aServiceProvider)
        {
            mProjectFile = aProjectFile;
            mServiceProvider = aServiceProvider;
        }

        public void UpgradeProject()
        {
            // Build and Rebuild get an Error task, so running either stops with the download
            // message; Clean and ResolveAssemblyReferences are added empty.
            if (ShouldAddTarget("Build"))
                AddBuildTarget("Build");

            if (ShouldAddTarget("Rebuild"))
                AddBuildTarget("Rebuild");

            if (ShouldAddTarget("Clean"))
                AddTarget("Clean");

            if (ShouldAddTarget("ResolveAssemblyReferences"))
                AddTarget("ResolveAssemblyReferences");

            if (ShouldUpgradeProjectImports())
                UpgradeProjectImports();
        }

        private bool ShouldUpgradeProjectImports()
        {
            try
            {
                var rootElement = ProjectRootElement.Open(mProjectFile);
                var imports = new List<ProjectImportElement>(rootElement.Imports);
                // The expected layout is exactly two imports: the custom path with any condition
                // and the MSBuild path with its exact condition, all compared case-insensitively;
                // anything else triggers a rewrite.
                if (imports.Count != 2)
                    return true;

                var customImport = imports.Exists(x => string.Equals(x.Project, kCustomImportPath, StringComparison.OrdinalIgnoreCase));
                if (!customImport)
                    return true;

                var msBuildImportElem = imports.Find(x => string.Equals(x.Project, kMsBuildImportPath, StringComparison.OrdinalIgnoreCase));
                if (msBuildImportElem == null)
                    return true;

                if (!string.Equals(msBuildImportElem.Condition, kMsBuildImportPathCondition, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch (Exception ex)
            {
                AdvInstLogger.Info(ex.Message);
            }
            // Reached both when the imports already match and when reading failed, so an
            // unreadable file is left untouched.
            return false;
        }

        private bool ShouldAddTarget(string aTargetName)
        {
            try
            {
                var rootElement = ProjectRootElement.Open(mProjectFile);
                var targets = new List<ProjectTargetElement>(rootElement.Targets);
                // A target with the same name in any letter case counts as present.
                if (targets.Exists(t => string.Equals(t.Name, aTargetName, StringComparison.OrdinalIgnoreCase)))
                    return false;
            }
            catch (Exception ex)
            {
                AdvInstLogger.Info(ex.Message);
            }
            return true;
        }

        private void UpgradeProjectImports()
        {
            try
            {
                var rootElement = ProjectRootElement.Open(mProjectFile);
                var imports = new List<ProjectImportElement>(rootElement.Imports);
                // The imports are copied first so that removing them does not change the sequence
                // being iterated; every existing import is dropped, not only the expected two.
                foreach (var elem in imports)
                {
                    rootElement.RemoveChild(elem);
                }

                rootElement.AddImport(kCustomImportPath).Condition = kCustomImportPathCondition;
                rootElement.AddImport(kMsBuildImportPath).Condition = kMsBuildImportPathCondition;

                rootElement.Save();
            }
            catch (Exception ex)
            {
                AdvInstLogger.Info(ex.Message);
            }
        }

        private void AddBuildTarget(string aBuildTargetName)
        {
            var target = AddTarget(aBuildTargetName);
            var task = target.AddTask("Error");
            task.SetParameter("Text", kBuildTargetErrorText);
            // ContainingProject is the root opened in AddTarget, which already saved the empty
            // target; this second save writes the Error task.
            target.ContainingProject.Save();
        }

        /// <summary>
        /// The added target is saved at once, whether or not the imports need an upgrade.
        /// </summary>
        private ProjectTargetElement AddTarget(string aTargetName)
        {
            var root = ProjectRootElement.Open(mProjectFile);
            var target = root.AddTarget(aTargetName);
            root.Save();
            return target;
        }
    }
}
