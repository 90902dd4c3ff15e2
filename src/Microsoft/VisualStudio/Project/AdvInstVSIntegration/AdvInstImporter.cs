using System;

using System.IO;
using System.Windows;
using EnvDTE;

using EnvDTE80;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using IServiceProvider = System.IServiceProvider;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    /// <summary>
    /// Import a source project into an AdvancedInstaller project 
    /// </summary>
    public sealed class AdvInstImporter : IAdvInstImporter, SAdvInstImporter
    {
        /// <summary>
        /// service provider
        /// </summary>
        private IServiceProvider mServiceProvider;

        /// <summary>
        /// Visual Studio solution interface
        /// </summary>
        private IVsSolution mSolution = null;

        /// <summary>
        /// environment automation object interface
        /// </summary>
        private DTE mDTE = null;

        /// <summary>
        /// current imported project
        /// </summary>
        private string mCurrentImportedFile = string.Empty;

        /// <summary>
        /// language of the new project
        /// </summary>
        private string mNewProjLanguage = string.Empty;

        /// <summary>
        /// license of the new project
        /// </summary>
        private string mNewProjLicense = string.Empty;

        /// <summary>
        /// create new Advinst project when we also have a update project
        /// </summary>
        private bool mCreateNewProj = false;

        /// <summary>
        /// flag that marks that we need to import wixproj project
        /// </summary>
        private bool mIsWix = false;

		/// <summary>
		/// Name of the MSBuild property in the new project file that stores the braced GUID of the
		/// source project; IsProjectAlreadyImported reads the same name, so both sides must stay in
		/// step.
		/// </summary>
		public const string kImportedProjectPropertyName = "ImportedProject";

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="aServiceProvider"></param>
        public AdvInstImporter(IServiceProvider aServiceProvider)
        {
            mServiceProvider = aServiceProvider;
            // Both services are looked up once here; if either is missing the field stays null and
            // the first import call throws.
            mSolution = mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            mDTE = mServiceProvider.GetService(typeof(DTE)) as DTE;
        }

        /// <summary>
        /// Import a project into an AdvInst filesystem
        /// </summary>
        /// <param name="aProject"></param>
        /// <returns></returns>
		public int ImportProject(IVsHierarchy aProject, bool aNewAdvinstProject, string aNewProjLanguage, string aNewProjectLicense, bool aIsWix)
        {

            string canonicalName = string.Empty;
            ErrorHandler.ThrowOnFailure(aProject.GetCanonicalName(
                (uint)VSConstants.VSITEMID.Root,
                out canonicalName));

			Guid projectGuid = Guid.Empty;
	        ErrorHandler.ThrowOnFailure(mSolution.GetGuidOfProject(aProject, out projectGuid));

            EnvDTE.Project prjAut = null;
            ErrorHandler.ThrowOnFailure(AdvInstAutomationUtil.GetProjectFromIVsHierarchy(mServiceProvider, aProject, out prjAut));
            object hierarchyName = null;
            if (prjAut == null)
                ErrorHandler.ThrowOnFailure(aProject.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_Name, out hierarchyName));

            // The canonical name of the root item is the project file path, and the automation
            // name seeds the new project's folder and name; an unloaded project (unmodeled, so it
            // has no automation object) gives its hierarchy name instead.
            return ImportProjectFile(canonicalName, prjAut != null ? prjAut.Name : (string)hierarchyName, projectGuid, 
                aNewAdvinstProject, aNewProjLanguage, aNewProjectLicense, aIsWix);
        }

        /// <summary>
        /// Import a project file into AdvInst's filesystem
        /// </summary>
        /// <param name="aProjectFilePath"></param>
        /// <returns></returns>
		public int ImportProjectFile(string aProjectFilePath, string aProjectName, Guid aImportedProjGuid, 
			bool aNewAdvinstProject, string aNewProjLanguage, string aNewProjectLicense, bool aIsWix)
        {
            // These fields are published for the duration of the call through the IAdvInstImporter
            // getters, so they must be set before AddFromTemplate, which is where the new project
            // is created.
            mCurrentImportedFile = aProjectFilePath;

            // set the new metadata
            mNewProjLanguage = aNewProjLanguage;
            mNewProjLicense = aNewProjectLicense;
            mCreateNewProj = aNewAdvinstProject;
            // mIsWix is not reset in the finally block, so IsWix keeps the value from the last
            // import until the next call sets it again.
            mIsWix = aIsWix;

            // The finally block clears the per-import state even when template lookup or project
            // creation throws, so the getters never report a finished import.
            try
            {
                // if we need to create a new Advinst project
                if (mCreateNewProj)
                {
                    Solution2 sln = mDTE.Solution as Solution2;
                    // The template must be registered under this name and language, otherwise the
                    // lookup fails and nothing is added.
                    string template = sln.GetProjectTemplate("Advanced Installer Project", "AIProject");

                    string projectFolder;
                    string projectName;
                    ComputeProjectFolderAndName(aProjectName, out projectFolder, out projectName);

                    // first, add a new Advanced Installer project
                    sln.AddFromTemplate(template, projectFolder, projectName, false);

                    // find the new project in the solution
                    EnvDTE.Project prjAut =
                        AdvInstAutomationUtil.FindProjectByName(this.mServiceProvider, projectName);
                    // The project is found by name after it is added, which relies on
                    // ComputeProjectFolderAndName having produced a name that is unique in the
                    // solution.
                    if (prjAut == null)
                    {
                        throw new Exception("Cannot find the new project.");
                    }

					//if we do not have a GUID to an import source projext
					//we do not need to do anything else
					if (aImportedProjGuid == Guid.Empty)
					{
						return VSConstants.S_OK;
					}

                    // remember the imported project in the new project file
                    IVsHierarchy prjHierarchy;
                    ErrorHandler.ThrowOnFailure(AdvInstAutomationUtil.GetIVsHierarchyFromProject(mServiceProvider, prjAut, out prjHierarchy));
                    IVsBuildPropertyStorage propertyStorage = prjHierarchy as IVsBuildPropertyStorage;
                    // If the hierarchy has no build property storage, the link is skipped
                    // silently, and a later solution open will offer the same source project for
                    // import again.
                    if (propertyStorage != null)
                    {
                        // The "B" format gives the braced form, for example {xxxxxxxx-...}, which
                        // is the exact string IsProjectAlreadyImported compares against.
                        ErrorHandler.ThrowOnFailure(propertyStorage.SetPropertyValue(kImportedProjectPropertyName, null,
                            (uint)_PersistStorageType.PST_PROJECT_FILE, aImportedProjGuid.ToString("B")));
                    }
                }
            }
            finally
            {
                mCurrentImportedFile = string.Empty;

                // set the new metadata
                mNewProjLanguage = string.Empty;
                mNewProjLicense = string.Empty;
                mCreateNewProj = false;
            }

            // When mCreateNewProj is false no project is created, yet the call still returns S_OK.
            return VSConstants.S_OK;
        }

        /// <summary>
        /// decide if we need to create a new Advanced Installer project 
        /// to import the solution/project file
        /// </summary>
        /// <returns></returns>
        bool IAdvInstImporter.IsCreateNewAdvInstProj()
        {
            // Returns true only while ImportProjectFile is running with a request for a new
            // project; at all other times it returns false.
            return mCreateNewProj;
        }

        /// <summary>
        /// Check if we are importing a wixproj
        /// </summary>
        /// <returns></returns>
        bool IAdvInstImporter.IsWix()
        {
            return mIsWix;
        }

        /// <summary>
        /// Get the current file that is imported
        /// </summary>
        /// <returns></returns>
        string IAdvInstImporter.GetCurrentFile()
        {
            return mCurrentImportedFile;
        }

        /// <summary>
        /// get the language for the new project
        /// </summary>
        /// <returns>project language</returns>
        string IAdvInstImporter.GetNewProjLanguage() {
            return mNewProjLanguage;
        }

        /// <summary>
        /// get the license for the new project
        /// </summary>
        /// <returns>project license</returns>
        string IAdvInstImporter.GetNewProjLicense() {
            return mNewProjLicense;
        }

        #region private functions

        /// <summary>
        /// computes a project folder that doesn't exist and a project name that is 
        /// unique
        /// </summary>
        /// <param name="aSeed"></param>
        /// <param name="aProjectFolder"></param>
        /// <param name="aProjectName"></param>
        private void ComputeProjectFolderAndName(string aSeed, out string aProjectFolder, out string aProjectName)
        {
            // it's better to store the solution's folder, so we'll know where to add the AIP
            string solutionDir, solutionFile, solutionUserFile;
            ErrorHandler.ThrowOnFailure(mSolution.GetSolutionInfo(out solutionDir, out solutionFile, out solutionUserFile));
            
            int suffix = 0;
            // solutionDir is used as a prefix without adding a separator, so it must already end
            // with one. For example, with seed "Setup" the first try is "<dir>Setup_advinst\" and
            // then "<dir>Setup_advinst1\", "<dir>Setup_advinst2\" and so on.
            aProjectFolder = string.Format("{0}{1}_advinst\\", solutionDir, aSeed);
            aProjectName = string.Format("{0}_advinst", aSeed);
            
            // check if the directory already exist 
            // we cannnot check if the file already exist because the user could have added 
            // another project that has the same name, and the solution was not saved yet
            while (Directory.Exists(aProjectFolder))
            {
                aProjectFolder = string.Format("{0}{1}_advinst{2}\\", solutionDir, aSeed, ++suffix);
                aProjectName = string.Format("{0}_advinst{1}", aSeed, suffix);
            }
        }

        #endregion
    }

    /// <summary>
    /// Converts an InstallShield project by passing the sibling .isl path to the importer, then
    /// removes the source project from the solution.
    /// </summary>
    public class AdvInstIsprojImporter
    {
        private IServiceProvider mServiceProvider;
        private IAdvInstImporter mAdvinstImporter;
        private IVsSolution mSolution = null;

        public AdvInstIsprojImporter(IServiceProvider aServiceProvider)
        {
            mServiceProvider = aServiceProvider;
            mAdvinstImporter = mServiceProvider.GetService(typeof(SAdvInstImporter)) as IAdvInstImporter;
            mSolution = mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
        }

        /// <summary>
        /// Convert an InstallShield project into an Advanced installer project
        /// </summary>
        /// <param name="aProjHierarchy"></param>
        /// <returns></returns>
        public int Convert(IVsHierarchy aProjHierarchy)
        {
            string projectPath = string.Empty;
            ErrorHandler.ThrowOnFailure(aProjHierarchy.GetCanonicalName(
                (uint)VSConstants.VSITEMID.Root,
                out projectPath));

            // convert from ism to isl
            string islProjectPath = Path.ChangeExtension(projectPath, "isl");

            object projectNameObject = null;
            ErrorHandler.ThrowOnFailure(aProjHierarchy.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_Name, out projectNameObject));
            string projectName = projectNameObject as string;


            // Guid.Empty means the new project records no link to its source, so this conversion
            // is never detected as already imported.
            ErrorHandler.ThrowOnFailure(mAdvinstImporter.ImportProjectFile(
                islProjectPath, projectName, Guid.Empty, true, string.Empty, string.Empty, false));
            
            // after the conversion is done, we have to close the project and delete it from the solution 
            ErrorHandler.ThrowOnFailure(mSolution.CloseSolutionElement(
                (uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_DeleteProject, 
                aProjHierarchy,
                0));

            return VSConstants.S_OK;


        }
    }
}
