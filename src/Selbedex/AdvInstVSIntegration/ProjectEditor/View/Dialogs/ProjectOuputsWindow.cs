/*
 * Shows a dialog listing each solution project with its supported output groups as checkable
 * nodes, built from the outputs manager when the window is created. A copy of the initial nodes is
 * kept so that OK with nothing changed closes with a false result; otherwise SaveTree sends one
 * add or remove notification per group to the manager. SelectedProjects separately turns the
 * current checks into new interop project objects. Checking a publish group first checks the
 * installer version and the project's publish profiles.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

using Advinst.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.Properties;
using Selbedex.AdvInstVSIntegration.ProjectEditor.Utilities;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.ProjectOutputs;


using Task = System.Threading.Tasks.Task;
using IVsProject = Advinst.Interop.IVsProject;
using IVsOutputGroup2 = Advinst.Interop.IVsOutputGroup2;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.Dialogs
{
    public sealed partial class ProjectOuputsWindow : Microsoft.VisualStudio.PlatformUI.DialogWindow, IDisposable
    {
        #region Fields

        /// <summary>
        /// Supplies the service provider, the solution's projects and outputs, the supported groups
        /// per project and the referenced-project settings, and receives the change notifications
        /// from SaveTree.
        /// </summary>
        private IProjectOutputsManager mAdvinstManager;
        #endregion

        #region Constructors
        public ProjectOuputsWindow(IProjectOutputsManager aOutputsManager)
        {
            mAdvinstManager = aOutputsManager;
            ProjectNodes = new List<ProjectNode>();
            InitialProjectNodes = new List<ProjectNode>();
            // PopulateTree sets ProjectsTree.ItemsSource, so the named controls created by
            // InitializeComponent must exist first, and both lists must already be created for it
            // to fill.
            InitializeComponent();
            PopulateTree();
            // Set last, to the window itself, so bindings see the filled lists.
            DataContext = this;
        }
        #endregion

        #region Properties

        public List<ProjectNode> ProjectNodes { get; private set; }

        public List<ProjectNode> InitialProjectNodes { get; private set; }

        /// <summary>
        /// Built anew on each read from the current check states; the source interop projects are
        /// not changed.
        /// </summary>
        public List<IVsProject> SelectedProjects
        {
            get
            {
                var lProjects = new List<IVsProject>();

                foreach(var lProject in ProjectNodes)
                {
                    // The new project keeps only the Id and Name; its groups are rebuilt below.
                    IVsProject lNewProject = new Advinst.Interop.VsProjectClass() { Id = lProject.Project.Id, Name = lProject.Project.Name };
                    foreach(var lOutputGroup in lProject.OutputGroupNodes)
                    {
                        // A checked WebsiteOutput group also carries the source project's
                        // PrimaryOutput files in an extra PrimaryOutput group, and First throws if
                        // the source has no such group; an unchecked one still adds an empty
                        // PrimaryOutput group.
                        if(lOutputGroup.OutputName == "WebsiteOutput")
                        {    
                            var lPrimaryOutputGroup = lNewProject.AddOutputGroup("PrimaryOutput");
                            if(lOutputGroup.IsChecked)
                            {
                                lPrimaryOutputGroup.OutputFiles = lProject
                                        .Project
                                        .OutputGroups
                                        .First(og => og.Name == "PrimaryOutput")
                                        .OutputFiles;
                            }
                        }

                        // Every group is added, checked or not; only checked groups get files and,
                        // when the interop object supports IVsOutputGroup2, the shortcut flag.
                        var lNewOutput = lNewProject.AddOutputGroup(lOutputGroup.OutputName);
                        if (lOutputGroup.IsChecked)
                        {
                            lNewOutput.OutputFiles = lOutputGroup.Files.ToArray();
                            if (lNewOutput is IVsOutputGroup2 lNewOutput2)
                            {
                                lNewOutput2.CreateShortcut = lOutputGroup.CreateShortcut;
                            }
                        }
                    }

                    // A TargetPath group is always added, and filled only when the source project
                    // has one.
                    var lTargetPath = lNewProject.AddOutputGroup("TargetPath");
                    var lSourceTargetPath = lProject
                        .Project
                        .OutputGroups
                        .FirstOrDefault(g => g.Name == "TargetPath");
                    if (lSourceTargetPath != null)
                    {
                        lTargetPath.OutputFiles = lSourceTargetPath.OutputFiles;
                    }

                    lProjects.Add(lNewProject);
                }


                return lProjects;
            }
        }

        #endregion

        #region Event Handlers
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Nothing changed, by ProjectNode equality against the initial copies in order, closes
            // with false, the same result as Cancel, and sends no notifications.
            if (Enumerable.SequenceEqual(ProjectNodes, InitialProjectNodes))
            {
                DialogResult = false;
                return;
            }

            // True only if every notification was sent without an exception.
            DialogResult = SaveTree();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void HyperlinkCheckAll_RequestNavigate(object sender, RoutedEventArgs e)
        {
            SelectAllNodes(true);
        }

        private void HyperlinkCheckNone_RequestNavigate(object sender, RoutedEventArgs e)
        {
            SelectAllNodes(false);
        }

        #endregion

        #region Methods

        private void PopulateTree()
        {
            // Without the solution service the method returns before setting ItemsSource, leaving
            // the tree empty.
            if (!(mAdvinstManager.ServiceProvider.GetService(typeof(IVsSolution)) is IVsSolution lSolution))
            {
                return;
            }

            foreach (IVsProject iProject in mAdvinstManager.GetSolutionProjectsOutputs())
            { 
                
                var lProject = new ProjectNode(iProject);

                // A null icon is passed on when no icon source gives one.
                lProject.SetIcon(GetProjectIcon(lSolution, iProject.Id));
                ProjectNodes.Add(lProject);

                // The automation project is looked up only to ask the manager which output groups
                // it supports.
                var lProjectDTE = AdvInstAutomationUtil.FindProjectById(mAdvinstManager.ServiceProvider, iProject.Id);
                foreach (var lGroupName in mAdvinstManager.GetSupportedOutputGroups(lProjectDTE))
                {
                    lProject.OutputGroupNodes.Add(CreateGroupNode(lProject, lGroupName));
                }
                
                // Project outputs will be compared when closing the window, so a separate copy of the initial state is kept.
                InitialProjectNodes.Add(new ProjectNode(lProject));
            }

            ProjectsTree.ItemsSource = ProjectNodes;
        }

        private ProjectOutputGroupNode CreateGroupNode(ProjectNode aProjectNode, string aGroupName)
        {
            // Guid.Parse throws FormatException for an Id that is not a GUID; the entry is null
            // when no referenced project matches this project's GUID.
            var lAdvinstProjectRef = mAdvinstManager.ReferencedProjects.FirstOrDefault(pr => pr.ReferencedProjectGuid == Guid.Parse(aProjectNode.Project.Id));
            // PublishOutput groups get the publish node type, which also takes the service
            // provider.
            var lGroupNode = aGroupName == "PublishOutput"
                ? new PublishProjectOutputGroupNode(mAdvinstManager.ServiceProvider, aProjectNode, aGroupName, lAdvinstProjectRef)
                : new ProjectOutputGroupNode(aProjectNode, aGroupName, lAdvinstProjectRef);
            // The shortcut flag starts on only for a non-publish group that is checked and whose
            // referenced-project entry asks for a shortcut.
            lGroupNode.CreateShortcut = aGroupName != "PublishOutput" && lGroupNode.IsChecked && lAdvinstProjectRef.CreateShortcut;

            // Files the project already lists for a group of the same name are shown in the node;
            // otherwise it starts with no files.
            var lOutputGroup = aProjectNode.Project.OutputGroups.FirstOrDefault(g => g.Name == aGroupName);
            if (lOutputGroup != null)
            {
                lGroupNode.Files.AddRange(lOutputGroup.OutputFiles);
            }

            return lGroupNode;
        }

        /// <summary>
        /// Sends one add or remove notification for every group of every project the automation
        /// model can find, changed or not. Any exception stops the loop and is logged, so later
        /// groups are not notified, and false is returned.
        /// </summary>
        private bool SaveTree()
        {
            AdvInstLogger.Info(string.Format(CultureInfo.CurrentCulture, "{0}: Entering SaveTree()", ToString()));
            try
            {
                foreach (var lProject in ProjectNodes)
                {
                    var lProjectDTE = AdvInstAutomationUtil.FindProjectById(mAdvinstManager.ServiceProvider, lProject.Project.Id);
                    if (lProjectDTE != null)
                    {
                        foreach (var lOutput in lProject.OutputGroupNodes)
                        {
                            // PublishProfile carries the selected profile in serialized form for
                            // publish groups and an empty string for all others.
                            mAdvinstManager.NotifyProjectChanged(this, new ProjectOutputChangeEventArgs()
                            {
                                Project = lProjectDTE,
                                Reason = lOutput.IsChecked
                                            ? ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded
                                            : ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputRemoved,
                                CreateShortcut = lOutput.CreateShortcut,
                                OutputName = lOutput.OutputName,
                                PublishProfile = lOutput is PublishProjectOutputGroupNode
                                                    ? (lOutput as PublishProjectOutputGroupNode)
                                                        ?.SelectedPublishProfileSerialized
                                                    : string.Empty
                            });
                        }
                    }
                }
            }
            catch (Exception aEx)
            {
                AdvInstLogger.Error(aEx);
                System.Diagnostics.Trace.TraceError(aEx.Message);
                System.Diagnostics.Trace.TraceError(aEx.StackTrace);
                return false;
            }
            AdvInstLogger.Info(string.Format(CultureInfo.CurrentCulture, "{0}: Exit SaveTree()", ToString()));
            return true;
        }
        
        #endregion

        #region Helpers

        private System.Drawing.Bitmap GetProjectIcon(IVsSolution aSolution, string aProjectId)
        {
            // A non-GUID Id or a project the solution cannot resolve yields no icon.
            if (!Guid.TryParse(aProjectId, out var lProjectGuid))
            {
                return null;
            }

            if (ErrorHandler.Failed(aSolution.GetProjectOfGuid(ref lProjectGuid, out var lHierarchy))) {
                return null;
            }

            // Sources are tried in order until one gives a non-zero handle: the image list, then
            // the hierarchy's icon handle, then the shell icon of the project file, each for the
            // hierarchy's root item.
            var lIconHandle = GetIconWithImageList(lHierarchy, VSConstants.VSITEMID_ROOT);
            // The image list and the shell hand over icons of our own; the hierarchy keeps its own.
            var lOwnsIcon = lIconHandle != IntPtr.Zero;
            if (lIconHandle == IntPtr.Zero)
            {
                // Try to get the icon the "old" way.
                lIconHandle = this.GetIconWithoutImageList(lHierarchy, VSConstants.VSITEMID_ROOT);
                if (lIconHandle == IntPtr.Zero)
                {
                    // Get the icon for the file.

                    var lProject = AdvInstAutomationUtil.FindProjectById(mAdvinstManager.ServiceProvider, aProjectId);
                    
                    // Getting the icon failed, get the standard file icon.
                    lIconHandle = GetShellIcon(lProject?.FullName);
                    lOwnsIcon = true;
                }

            }

            // Did we succeed in getting the icon?
            if (lIconHandle != IntPtr.Zero)
            {
                // We got the icon, return it; the bitmap is a copy, so an icon of our own is destroyed.
                var lBitmap = Bitmap.FromHicon(lIconHandle);
                if (lOwnsIcon)
                {
                    ExtUtils.IconExtractor.NativeMethods.DestroyIcon(lIconHandle);
                }
                return lBitmap;
            }
            // We did not get the icon.
            return null;
        }

        private IntPtr GetIconWithImageList(IVsHierarchy hierarchy, uint itemId)
        {
            IntPtr icon = IntPtr.Zero;
            // see if we can get the image list
            object oIvsImageList = null;
            // The image list handle is always read from the root item, while the icon index below
            // is read for the given item.
            if (hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconImgList, out oIvsImageList) == VSConstants.S_OK)
            {
                // The property arrives as a boxed number and is widened to 64 bits before becoming
                // a handle.
                IntPtr iImageList = new IntPtr(Convert.ToInt64(oIvsImageList));
                object oIconIndex = null;

                // get the index into the image list for this project type
                if (hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_IconIndex, out oIconIndex) == VSConstants.S_OK)
                {
                    int iconIndex = Convert.ToInt32(oIconIndex);

                    icon = Microsoft.VisualStudio.Project.UnsafeNativeMethods.ImageList_GetIcon(iImageList, iconIndex, 0);
                }
            }
            // Zero when either property is unavailable; otherwise the icon made from the list
            // belongs to the caller, and GetProjectIcon destroys it.
            return icon;
        }

        private IntPtr GetIconWithoutImageList(IVsHierarchy aHierarchy, uint aItemId)
        {
            IntPtr icon = IntPtr.Zero;
            object oIvssImage = null;
            if (aHierarchy.GetProperty(aItemId, (int)__VSHPROPID.VSHPROPID_IconHandle, out oIvssImage) == VSConstants.S_OK)
            {
                // Zero when the hierarchy exposes no icon handle.
                icon = new IntPtr(Convert.ToInt64(oIvssImage));
            }
            return icon;
        }

        private IntPtr GetShellIcon(string fullFileName)
        {
            var icon = IntPtr.Zero;
            // A null or empty path skips the shell call and returns zero.
            if (!string.IsNullOrEmpty(fullFileName))
            {
                Utilities.Shell32.SHFILEINFO fileInfo = new Utilities.Shell32.SHFILEINFO();
                uint flags = 0x101; // SHGFI_ICON | SHGFI_SMALLICON
                Utilities.Shell32.SHGetFileInfo(fullFileName, /*ignored*/0, ref fileInfo, (uint)Marshal.SizeOf(fileInfo), flags);
                // A zero HIcon means the shell gave no icon; a non-zero one is returned for the
                // caller to destroy.
                if (!IntPtr.Zero.Equals(fileInfo.HIcon))
                {
                    icon = fileInfo.HIcon;
                }
            }
            return icon;
        }

        private void SelectAllNodes(bool aSelect)
        {
            foreach (var lProject in ProjectNodes)
            {
                foreach (var lGroup in lProject.OutputGroupNodes)
                {
                    // Changes only the node state, so OK still compares it against the initial
                    // copies, as with manual clicks.
                    lGroup.IsChecked = aSelect;
                }
            }
        }


        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            // Only the initial-state copies made in PopulateTree are disposed here.
            foreach (var lProj in InitialProjectNodes)
            {
                lProj.Dispose();
            }
        }

        #endregion

        #region Event Handlers
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only checkboxes bound to publish nodes are handled; all others return at once.
            if (!(sender is CheckBox lCheckBox) || !(lCheckBox.DataContext is PublishProjectOutputGroupNode lPublishOutput))
            {
                return;
            }
            var lAdvinstVersion = ComServerLauncher.Instance.CurrentVersion;
            
            // A null version passes the check; an installer older than the publish support version
            // gets a notice, and the box is unchecked.
            if(lAdvinstVersion != null && lAdvinstVersion < AdvInstConsts.AdvinstPublishSupportVersion)
            {
                MessageBox.Show(
                    string.Format(AppResources.AdvinstPublishSupportVersionConstraint,
                        AdvInstConsts.AdvinstPublishSupportVersion.ToString()),
                    AppResources.AdvinstCaption,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                lCheckBox.IsChecked = false;
                return;
            }

            // With no publish profiles a yes/no question is shown: Yes closes the dialog, selects
            // this project in Solution Explorer and runs Build.PublishSelection on it; No unchecks
            // the box.
            if (!lPublishOutput.PublishProfiles.Any())
            {
                if (MessageBox.Show(
                        AppResources.NoFolderProfilesQuestion,
                        AppResources.AdvinstCaption,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The result is set before Close, so callers see false and no notifications
                    // are sent.
                    DialogResult = false;
                    Close();

                    var lSp = mAdvinstManager.ServiceProvider;
                    if (lSp.GetService(typeof(EnvDTE.DTE)) is EnvDTE.DTE lDte)
                    {
                        (lDte as EnvDTE80.DTE2).ToolWindows.SolutionExplorer.Parent.Activate();
                        AdvInstAutomationUtil.FindSolutionExplorerProject(lSp, lPublishOutput.ProjectNode.Project.Id).Select(
                            EnvDTE.vsUISelectionType.vsUISelectionTypeSelect);

                        lDte.ExecuteCommand("Build.PublishSelection", string.Empty);
                    }
                }
                else
                {
                    lCheckBox.IsChecked = false;
                }

                return;
            }

            // With profiles present the box stays checked and only an information message is
            // shown.
            MessageBox.Show(
                AppResources.PublishProfileOutputsUpdateInfo,
                AppResources.AdvinstCaption,
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }


        #endregion
    }
}
