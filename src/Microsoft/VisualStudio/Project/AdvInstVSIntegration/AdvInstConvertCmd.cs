/*
 * Adds an IDE menu command that converts the selected setup project into the installer tool's
 * project format. Init registers the command with a status handler, so the command is shown only
 * while ShouldShowCommand accepts the current selection. When the command runs, OnConvertToAiProj
 * first repeats a prompt dialog until the registry no longer reports the tool as not installed or
 * the user cancels. It then reads the project kind GUID and hands the project to the vdproj,
 * isproj or wixproj importer. Both handlers get the project from GetSelectedProject, which reads
 * the shell's current selection.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Microsoft.Internal.VisualStudio.PlatformUI;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    public class AdvInstConvertCmd
    {
        /// <summary>
        /// Used to look up the menu service and the selection monitor, and passed on to the dialog
        /// and the importers.
        /// </summary>
        private System.IServiceProvider mServiceProvider;

        public AdvInstConvertCmd(System.IServiceProvider aServiceProvider)
        {
            this.mServiceProvider = aServiceProvider;

            // If the menu command service is unavailable, Init returns without adding the command,
            // so neither handler is ever called.
            Init();
        }

        private void OnConvertToAiProj(object sender, EventArgs e)
        {
            // Starts true so the prompt can run. Retry sets it true and the registry is checked
            // again; Cancel, or closing the dialog with no result, turns the null DialogResult
            // into false through GetValueOrDefault.
            bool retry = true;

            while(AIPathFromRegistry.GetAdvinstState() == AIPathFromRegistry.AdvinstState.NotInstalled
                  && retry == true)
            {
                // A new dialog is built on each pass because a closed WPF window cannot be shown
                // again.
                AdvInstDownloadPromptDlg messageDialog = new AdvInstDownloadPromptDlg(mServiceProvider, "Advanced Installer is missing", false);
                IntPtr hwndOwner = AdvInstAutomationUtil.GetParentHWnd(mServiceProvider);
                WindowHelper.ShowModal(messageDialog, hwndOwner);
                retry = messageDialog.DialogResult.GetValueOrDefault();
                // Frees the dialog's GDI logo bitmap before the next pass or the exit.
                messageDialog.Dispose();
            }

            if(retry == false)
            {
                return;
            }

            var selectedCommand = sender as OleMenuCommand;
            if (selectedCommand == null)
            {
                return;
            }

            IVsHierarchy project = GetSelectedProject();
            if (project == null)
            {
                return;
            }

            // The kind GUID is compared against the three supported project types, and the first
            // match converts the project and returns.
            Guid projectTypeGuid = AdvInstAutomationUtil.GetProjectKind(project);

            if (AdvInstProjectOutputsManager.kVdprojProjectType == projectTypeGuid)
            {
                AdvInstVdprojImporter vdprojImporter = new AdvInstVdprojImporter(mServiceProvider);
                vdprojImporter.Convert(project);
                return;
            }
            if (AdvInstProjectOutputsManager.kIsprojProjectType == projectTypeGuid)
            {
                AdvInstIsprojImporter isprojImporter = new AdvInstIsprojImporter(mServiceProvider);
                isprojImporter.Convert(project);
                return;
            }
            if (AdvInstProjectOutputsManager.kWixprojProjectType == projectTypeGuid)
            {
                AdvInstWixprojImporter wixprojImporter = new AdvInstWixprojImporter(mServiceProvider);
                wixprojImporter.Convert(project);
                return;
            }

            // Reached only when the kind matched none of the three types. The GUID is included in
            // the message.
            throw new ApplicationException("Cannot import project. Kind: " + projectTypeGuid.ToString());
        }

        private void OnBeforeQueryStatus(object sender, EventArgs e)
        {
            var selectedCommand = sender as OleMenuCommand;
            if (selectedCommand == null)
            {
                return;
            }

            // Visible and Supported are set together, so an unsuitable selection hides the command
            // instead of greying it out.
            bool showCommand = ShouldShowCommand();
            selectedCommand.Visible = showCommand;
            selectedCommand.Supported = showCommand;
        }

        private void Init()
        {
            OleMenuCommandService mcs = mServiceProvider.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

            if (null == mcs)
            {
                return;
            }

            // The IDE routes both execution and status queries for this command set GUID and ID
            // 515 to the handlers attached here.
            CommandID cmdConvert = new CommandID(GuidList.GuidAdvancedInstallerImportCmdSet, 515);
            var menuItemConvert = new OleMenuCommand(new EventHandler(OnConvertToAiProj), cmdConvert);
            menuItemConvert.BeforeQueryStatus += OnBeforeQueryStatus;
            mcs.AddCommand(menuItemConvert);
        }

        private bool ShouldShowCommand()
        {
            IVsHierarchy project = GetSelectedProject();
            if (project == null)
            {
                return false;
            }

            return AdvInstProjectOutputsManager.CanImportProject(project);
        }

        /// <summary>
        /// Returns a hierarchy only when the selection is the root node of a single hierarchy. It
        /// returns null for no selection, for several selected items, or for a child node, and
        /// throws if the selection monitor service is missing.
        /// </summary>
        private IVsHierarchy GetSelectedProject()
        {
            IVsHierarchy project = null;

            IVsMonitorSelection monitor = mServiceProvider.GetService(typeof(IVsMonitorSelection)) as IVsMonitorSelection;
            if (monitor == null)
            {
                throw new InvalidOperationException();
            }

            IntPtr hierarchyPtr = IntPtr.Zero;
            IntPtr selectionContainerPtr = IntPtr.Zero;

            try
            {
                uint itemsid;
                IVsMultiItemSelect mis = null;

                ErrorHandler.ThrowOnFailure(
                    monitor.GetCurrentSelection(
                    out hierarchyPtr,
                    out itemsid,
                    out mis,
                    out selectionContainerPtr));

                // VSITEMID_NIL or a zero hierarchy pointer means nothing is selected.
                if (itemsid == VSConstants.VSITEMID_NIL ||
                    hierarchyPtr == IntPtr.Zero)
                {
                    return project;
                }

                // Gets a managed wrapper for the hierarchy. The raw pointer still has to be
                // released in finally.
                IVsHierarchy hierarchy = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(hierarchyPtr) as IVsHierarchy;

                // Several items are selected, so no single project is returned.
                if (itemsid == VSConstants.VSITEMID_SELECTION)
                {
                    return project;
                }

                // Only the root item counts as the project. A file or folder node leaves the
                // result null.
                if (itemsid == VSConstants.VSITEMID_ROOT)
                {
                    project = hierarchy;
                }
            }
            finally
            {
                // GetCurrentSelection returns AddRef'd pointers. They are released here on every
                // path, including the early returns and exceptions.
                if (hierarchyPtr != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.Release(hierarchyPtr);
                }
                if (selectionContainerPtr != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.Release(selectionContainerPtr);
                }
            }

            return project;
        }
    }
}
