using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using System.Windows;
using IWin32Window = System.Windows.Forms.IWin32Window;
using System.Windows.Forms;

using System.Linq;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    /// <summary>
    /// Converts or imports a Visual Studio setup project into an Advanced Installer project 
    /// </summary>
    public class AdvInstVdprojImporter
    {
        private IServiceProvider mServiceProvider;
        private IVsSolution mSolution = null;
        private DTE mDTE = null;
        private IAdvInstImporter mAdvinstImporter = null;

        public AdvInstVdprojImporter(IServiceProvider aServiceProvider)
        {
            mServiceProvider = aServiceProvider;
            mSolution = mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            mDTE = mServiceProvider.GetService(typeof(DTE)) as DTE;
            mAdvinstImporter = mServiceProvider.GetService(typeof(SAdvInstImporter)) as IAdvInstImporter;
        }

        /// <summary>
        /// Import all Visual Studio setup projects from solution 
        /// </summary>
        /// <returns></returns>
        public int Import()
        {
            // Scans for setup projects that are not yet imported, asks the user which ones to
            // import, and imports the chosen ones. A cancelled dialog counts as success.
            List<IVsHierarchy> vdprojList;
            ErrorHandler.ThrowOnFailure(DetectVdProjects(out vdprojList));

            if (vdprojList.Count == 0)
            {
                return VSConstants.S_OK;
            }

            // PromptToImport returns S_FALSE when cancelled, or E_INVALIDARG without a shell; both end
            // the import quietly.
            if (PromptToImport(ref vdprojList) != VSConstants.S_OK)
            {
                return VSConstants.S_OK;
            }

            // perhaps the user unslected all projects in the list 
            if (vdprojList.Count == 0)
            {
                return VSConstants.S_OK;
            }

            ErrorHandler.ThrowOnFailure(ImportProjects(vdprojList));

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Convert a Visual Studio setup project into an Advanced Installer project
        /// </summary>
        /// <param name="aProjHierarchy"></param>
        /// <returns></returns>
        public int Convert(IVsHierarchy aProjHierarchy)
        {
            ErrorHandler.ThrowOnFailure(mAdvinstImporter.ImportProject(aProjHierarchy, true,
				string.Empty, string.Empty, false));

            // after the conversion is done,  we have to close the project and delete it from the solution 
			ErrorHandler.ThrowOnFailure(mSolution.CloseSolutionElement(
                (uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_DeleteProject,
                aProjHierarchy,
                0));
 
            return VSConstants.S_OK;
        }

        #region private functions

        private int DetectVdProjects(out List<IVsHierarchy> aProjectList)
        {
            aProjectList = new List<IVsHierarchy>();

            // get the projects enum (information about the unloaded projects in solution)
            // we need just the supported projec
            IEnumHierarchies enumHierarchies = null;

            Guid emptyGuid = Guid.Empty;
            // Only unloaded projects are listed, because setup projects are not supported and so
            // stay unloaded in the solution.
            uint enumFlag = (uint)__VSENUMPROJFLAGS.EPF_UNLOADEDINSOLUTION;

            int hr = mSolution.GetProjectEnum(enumFlag, ref emptyGuid, out enumHierarchies);
            if (hr != VSConstants.S_OK)
            {
                return hr;
            }

            if (enumHierarchies == null)
            {
                return VSConstants.S_OK;
            }

            // enumerate all projects and analyze them one by one
            IVsHierarchy[] hierarchies = new IVsHierarchy[1];
            uint fetched = 0;
            while (enumHierarchies.Next(1, hierarchies, out fetched) == VSConstants.S_OK && fetched == 1)
            {
                string canonicalName;
                hr = hierarchies[0].GetCanonicalName(
                    (uint)VSConstants.VSITEMID.Root,
                    out canonicalName);
                if (hr != VSConstants.S_OK)
                {
                    return hr;
                }

                if (Path.GetExtension(canonicalName) != ".vdproj")
                {
                    continue;
                }

				//check if the project interests us
				if (IsProjectAlreadyImported(hierarchies[0]) != true)
				{
					aProjectList.Add(hierarchies[0]);
				}
            }

            return VSConstants.S_OK;
        }


        private int ImportProjects(List<IVsHierarchy> aProjectList)
        {
            foreach (IVsHierarchy project in aProjectList)
            {
                string canonicalName;
                int hr = project.GetCanonicalName(
                    (uint)VSConstants.VSITEMID.Root,
                    out canonicalName);
                if (hr != VSConstants.S_OK)
                {
                    return hr;
                }

                if (Path.GetExtension(canonicalName) != ".vdproj")
                {
                    continue;
                }

                // create a new Advanced Installer project/file
                hr = mAdvinstImporter.ImportProject(project, true,
					string.Empty, string.Empty, false);
                if (hr != VSConstants.S_OK)
                {
                    return hr;
                }
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Remove projects from solution
        /// </summary>
        /// <param name="aProjectsList"></param>
        /// <returns></returns>
        private int RemoveProjects(List<IVsHierarchy> aProjectsList)
        {
            foreach (IVsHierarchy project in aProjectsList)
            {
                ErrorHandler.ThrowOnFailure(mSolution.CloseSolutionElement(
                    (uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_DeleteProject,
                    project,
                    0));
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Ask user to import VS projects from solution
        /// </summary>
        /// <param name="aProjectList"></param>
        /// <returns></returns>
        int PromptToImport(ref List<IVsHierarchy> aProjectList)
        {
            IVsUIShell uiShell = mServiceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (uiShell == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            
            // The dialog receives the list by ref and may remove projects the user unchecks, which
            // is why Import checks the count again.
            AdvInstImportDlg dlg = new AdvInstImportDlg(ref aProjectList, this.mSolution, uiShell);

            IntPtr owner;
            uiShell.GetDialogOwnerHwnd(out owner);
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Modeless shell windows are turned off while the dialog is shown and turned back on
            // even if ShowModal throws.
            uiShell.EnableModeless(0);
            try
            {
                Microsoft.Internal.VisualStudio.PlatformUI.WindowHelper.ShowModal(
                    dlg, owner);
            }
            finally
            {
                uiShell.EnableModeless(1);
            }

            // A closed dialog with no result makes .Value throw; only an explicit false counts as
            // a cancel.
            if (dlg.DialogResult.Value == false)
            {
                return VSConstants.S_FALSE;
            }

            return VSConstants.S_OK;
        }

		/// <summary>
		/// Check it the given project was already imported
		/// </summary>
		/// <param name="aProject"></param>
		/// <returns></returns>
		Nullable<bool> IsProjectAlreadyImported(IVsHierarchy aProject)
		{
			IEnumHierarchies enumHierarchies = null;

			Guid guidProjectFactory = GuidList.GuidAdvInstProjectFactory;
			// Lists every project in the solution that has this extension's project type, and
			// reads the link property each one stored when it was created.
			uint enumFlag = (uint) __VSENUMPROJFLAGS.EPF_MATCHTYPE | (uint) __VSENUMPROJFLAGS.EPF_ALLINSOLUTION;

			ErrorHandler.ThrowOnFailure(mSolution.GetProjectEnum(enumFlag, ref guidProjectFactory, out enumHierarchies));

			if (enumHierarchies == null)
			{
				return null;
			}

			Guid projectGuid;
			ErrorHandler.ThrowOnFailure(mSolution.GetGuidOfProject(aProject, out projectGuid));

			IVsHierarchy[] hierarchies = new IVsHierarchy[1];
			uint fetched = 0;
			while (enumHierarchies.Next(1, hierarchies, out fetched) == VSConstants.S_OK && fetched == 1)
			{
				IVsBuildPropertyStorage propertyStorage = hierarchies[0] as IVsBuildPropertyStorage;
				if (propertyStorage == null)
				{
					continue;
				}

				string importedProjectGuidStr;
				ErrorHandler.ThrowOnFailure(propertyStorage.GetPropertyValue(
					AdvInstImporter.kImportedProjectPropertyName, null, (uint)_PersistStorageType.PST_PROJECT_FILE, out importedProjectGuidStr));

				//project is already imported
				if (projectGuid.ToString("B") == importedProjectGuidStr)
				{
					return true;
				}
			}

			return false;
		}

		#endregion
    }
}
