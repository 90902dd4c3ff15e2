/*
 * Converts a WiX project into a new Advanced Installer project. It collects the paths of the
 * physical-file items at the top level of the project and joins them with '#' into one string. It
 * passes that string to the shared importer as the file to import, with the new-project and WiX
 * flags set. Then it closes the WiX project and deletes it from the solution. The new project's
 * name is seeded from the WiX project's hierarchy name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    class AdvInstWixprojImporter
    {
        private System.IServiceProvider mServiceProvider;
        private IAdvInstImporter mAdvinstImporter;
        private IVsSolution mSolution = null;

        public AdvInstWixprojImporter(System.IServiceProvider aServiceProvider)
        {
            mServiceProvider = aServiceProvider;
            mAdvinstImporter = mServiceProvider.GetService(typeof(SAdvInstImporter)) as IAdvInstImporter;
            mSolution = mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
        }

        /// <summary>
        /// Convert an Wix project into an Advanced installer project
        /// </summary>
        /// <param name="aProjHierarchy"></param>
        /// <returns></returns>
        public int Convert(IVsHierarchy aProjHierarchy)
        {
            object projectNameObject = null;
            ErrorHandler.ThrowOnFailure(aProjHierarchy.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_Name, out projectNameObject));

            List<string> wxsFiles = new List<string>();
            EnvDTE.Project project = null;
            ErrorHandler.ThrowOnFailure(Selbedex.AdvInstVSIntegration.ExtUtils.AdvInstAutomationUtil.GetProjectFromIVsHierarchy(aProjHierarchy, out project));
            // Only top-level items are read, because ProjectItems of the project is not walked
            // recursively. Files nested under folders are not collected.
            foreach (EnvDTE.ProjectItem item in project.ProjectItems)
            {
                if (string.Compare(item.Kind, EnvDTE.Constants.vsProjectItemKindPhysicalFile, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // FileNames is indexed from 1 to FileCount for each item.
                    for (short i = 1; i <= item.FileCount; i++)
                    {
                        wxsFiles.Add(item.FileNames[i]);
                    }
                }
            }

            if (!wxsFiles.Any())
            {
                // Throwing here means nothing is imported and the WiX project is not removed when
                // no file was found.
                throw new System.Exception("Project doesn't contain any supported wix file");
            }

            // Example: items a.wxs and b.wxs give "a.wxs#b.wxs" as the path. Guid.Empty makes the
            // importer stop after creating the project, so no imported-project GUID is written
            // into it.
            ErrorHandler.ThrowOnFailure(mAdvinstImporter.ImportProjectFile(
                System.String.Join("#", wxsFiles), projectNameObject as string, System.Guid.Empty, true, string.Empty, string.Empty, true));
            
            // after the conversion is done, we have to close the project and delete it from the solution 
            ErrorHandler.ThrowOnFailure(mSolution.CloseSolutionElement(
                (uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_DeleteProject, 
                aProjHierarchy,
                0));

            return VSConstants.S_OK;

        }

        
    }
}
