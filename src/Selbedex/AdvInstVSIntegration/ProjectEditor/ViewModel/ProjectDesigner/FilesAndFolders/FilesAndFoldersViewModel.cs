using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using Advinst.Interop;
using Microsoft.Internal.VisualStudio.PlatformUI;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders.File;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.Dialogs;
using Selbedex.AdvInstVSIntegration.Properties;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders
{
    //-----------------------------------------------------------------------
    /// <summary>
    /// Manages Files and Folders view and display logic
    /// </summary>
    //-----------------------------------------------------------------------
    public class FilesAndFoldersViewModel : BaseBuildViewModel
    {
        #region Contants
        //-----------------------------------------------------------------------
        /// <summary>
        /// Key categories
        /// </summary>
        //-----------------------------------------------------------------------
        private const string GROUPSCATEGORY = "Category";

        //-----------------------------------------------------------------------
        /// <summary>
        /// Key projects
        /// </summary>
        //-----------------------------------------------------------------------
        private const string GROUPSPROJECT = "ProjectName";

        //-----------------------------------------------------------------------
        /// <summary>
        /// Key outputs
        /// </summary>
        //-----------------------------------------------------------------------
        private const string GROUPSOUTPUT = "OutputGroupDisplay";

        //-----------------------------------------------------------------------
        /// <summary>
        /// Dictionary containing all the Output Groups and their respective names
        /// </summary>
        //-----------------------------------------------------------------------
        public static readonly Dictionary<string, string> kOutputGroupsDisplay = new Dictionary<string, string>()
        {
            { "References" , AppResources.OutputGroupDisplayReferences},
            { "PrimaryOutput" , AppResources.OutputGroupDisplayPrimary},
            { "ContentOutput" , AppResources.OutputGroupDisplayContent},
            { "LocalizedResourcesOutput" , AppResources.OutputGroupDisplayLocalizedResources},
            { "SymbolsOutput" , AppResources.OutputGroupDisplaySymbols},
            { "DocumentationOutput" , AppResources.OutputGroupDisplayDocumentation},
            { "ComTypeLibraryOutput" , AppResources.OutputGroupDisplayComTypeLibrary},
            { "WebsiteOutput" , AppResources.OutputGroupWebsiteContent},
            { "PublishOutput" , AppResources.OutputGroupDisplayPublish},
        };
        #endregion

        #region Properties
        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the selected target folder
        /// </summary>
        /// <value>The selected folder.</value>
        //-----------------------------------------------------------------------
        private FolderViewModel mSelectedFolder;
        public FolderViewModel SelectedFolder
        {
            get
            {
                return mSelectedFolder;
            }
            set
            {
                mSelectedFolder = value;
                // Changing the selection re-runs the view filter, which depends on SelectedFolder.
                RefreshDirMembersViewSource();
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets the target folder which is the root of the Folder U view
        /// </summary>
        /// <value>The target folder.</value>
        //-----------------------------------------------------------------------
        public FolderViewModel TargetFolder { get; private set; }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets the collection of dir members to be displayed
        /// </summary>
        /// <value>The dir members collection.</value>
        //-----------------------------------------------------------------------
        public List<DirectoryMember> DirectoryMembers { get; private set; }
        #endregion

        #region Contructors
        //-----------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the FilesAndFoldersViewModel class.
        /// </summary>
        /// <param name="aDataProvider">The data provider.</param>
        //-----------------------------------------------------------------------
        public FilesAndFoldersViewModel(IAdvinstDataProvider aDataProvider, IAdvinstBuild aBuild)
			: base ( aDataProvider, aBuild)
        {
            DirectoryMembers = new List<DirectoryMember>();

            //creat Target folder struture and expand
            TargetFolder = new FolderViewModel(null, "Target Computer", null) { IsExpanded = true };
            foreach (Tuple<string, string> DefaultFolderInfo in FolderViewModel.kDefaultFolders)
            {
                FolderViewModel Folder = new FolderViewModel(TargetFolder, DefaultFolderInfo.Item1, DefaultFolderInfo.Item2);
                // Of the default folders, only APPDIR starts expanded.
                Folder.IsExpanded = DefaultFolderInfo.Item1 == "APPDIR";
            }

			// Events are hooked only when the base class already provides a project.
			if (Project != null)
			{
				Project.FilesUpdated += OnFilesUpdated;
				Project.OutputGroupAdded += OutputGroupAdded;
				Project.OutputGroupRemoved += OutputGroupRemoved;
			}
		}
		#endregion

		#region Overridden Methods
		protected override void RegisterProjectEvents()
		{
			// Subscriptions made here come in addition to any made in the constructor.
			base.RegisterProjectEvents();
			Project.FilesUpdated += OnFilesUpdated;
			Project.OutputGroupAdded += OutputGroupAdded;
			Project.OutputGroupRemoved += OutputGroupRemoved;
		}

		//-----------------------------------------------------------------------
		/// <summary>
		/// Handles the OutputGroupAdded event
		/// </summary>
		/// <param name="sender">The event source.</param>		
		/// <param name="e">The <see cref="VsProjectOutputGroupAddedEventArgs"/> instance containing the event data.</param>
		//-----------------------------------------------------------------------
		private void OutputGroupAdded(object sender, VsProjectOutputGroupAddedEventArgs e)
        {
            //remove any output group that may be there from previous OG addition
            RemoveGroup(e.Project.Id, e.GroupName);

            // Any earlier copy of this group was removed just above, so the outputs of a project
            // and group are added only once.
            DirectoryMembers.AddRange(e.AddedOutputs.Select(o => new ProjectOutputFile(o)));

            foreach (var shortcut in e.ShortcutsGenerated)
            {
                //do not add the GAC or other shortcut outs
                if (!DirectoryMembers.Any(dm => dm.SourcePath == shortcut.SourcePath))
                {
                    DirectoryMembers.Add(new ShortcutFile(shortcut));
                }
            }

            // The folder tree is rebuilt from the current members before the member view is
            // refreshed, so the filter compares against up-to-date folders.
            LoadFolders(DirectoryMembers);
            RefreshDirMembersViewSource();
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Handles the OutputGroupRemoved event
        /// </summary>
        /// <param name="sender">The event source.</param>		
        /// <param name="e">The <see cref="VsProjectOutputGroupEventArgs"/> instance containing the event data.</param>
        //-----------------------------------------------------------------------
        private void OutputGroupRemoved(object sender, VsProjectOutputGroupEventArgs e)
        {
            RemoveGroup(e.Project.Id, e.GroupName);

            LoadFolders(DirectoryMembers);
            RefreshDirMembersViewSource();
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Removes the ouput group from data structures
        /// </summary>
        /// <param name="aProjectId">The project id.</param>
        /// <param name="aGroupName">Name of output group.</param>
        //-----------------------------------------------------------------------
        private void RemoveGroup(string aProjectId, string aGroupName)
        {
            Predicate<DirectoryMember> predicate = dm =>
                {
                    if (!(dm is ProjectOutputFile))
                    {
                        return false;
                    }
                    ProjectOutputFile vsProjectOutputFile = (ProjectOutputFile)dm;
                    return vsProjectOutputFile.ProjectId == aProjectId && vsProjectOutputFile.OutputGroup == aGroupName;
                };

            // The matches are copied to a list first, because removing items from DirectoryMembers
            // while enumerating it would throw.
            var removeDirMembers = DirectoryMembers.Where(dm => predicate(dm)).ToList();

            foreach (var removeDirMember in removeDirMembers)
            {
                DirectoryMembers.Remove(removeDirMember);
            }

            //if is primary remove all associated shortcuts
            if (aGroupName == "PrimaryOutput" && removeDirMembers.Count() > 0)
            {
                // When a primary output is removed, shortcuts whose SourcePath equals a removed
                // output's ProjectPath go with it. The removed items are still in removeDirMembers
                // after leaving DirectoryMembers, so this match still works.
                DirectoryMembers.RemoveAll(dm => dm is ShortcutFile && removeDirMembers.Any(rdm => dm.SourcePath == rdm.ProjectPath));
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Handles the FilesUpdated event 
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The <see cref="ProjectEventArgs"/> instance containing the event data.</param>
        //-----------------------------------------------------------------------
        private void OnFilesUpdated(object sender, ProjectEventArgs e)
        {
            RefreshDirMembers(e.Project);
            LoadFolders(DirectoryMembers);
            RefreshDirMembersViewSource();
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Loads the folders from aDirectoryMembers and refreshes view.
        /// </summary>
        /// <param name="aDirectoryMembers">The a directory members.</param>
        //-----------------------------------------------------------------------
        private void LoadFolders(IEnumerable<DirectoryMember> aDirectoryMembers)
        {
            var projectDirs = GetProjectDirectories(aDirectoryMembers);

            //remove folders that are not present anymore
            //first lvl
            foreach (var folderViewModel in TargetFolder.Folders)
            {
                RemoveOldFolders(folderViewModel, projectDirs);
            }

            //add folders
            foreach (var dirPath in projectDirs)
            {
                FolderViewModel currentFolder = TargetFolder;
                // For "APPDIR\bin", this finds or creates "APPDIR" under the target root, then
                // "bin" under it. Unlike IsLoaded, empty segments are not removed here.
                string[] dirNames = dirPath.Split(new char[] { '\\' });
                //add each tree lvl if doesn't exist already
                foreach (var dirName in dirNames)
                {
                    FolderViewModel foundFolder = currentFolder.Folders.FirstOrDefault(f => f.Name == dirName);
                    //add new folder to parent children list
                    currentFolder = foundFolder ?? new FolderViewModel(currentFolder, dirName, null);
                }
            }

            // Folders were added or removed in place, so the default view must be refreshed before
            // the bound tree shows the change.
            CollectionViewSource.GetDefaultView(TargetFolder.Folders).Refresh();
            // Every nested Folders collection is announced as changed, because the refresh above
            // only covers the first level.
            UpdateChildFolders(TargetFolder.Folders);

            // A selection that survived the rebuild is marked selected again so the tree shows it.
            // A pruned selection is left as it is.
            FolderViewModel currentFolderVM = SelectedFolder;
            if (IsLoaded(currentFolderVM))
            {
                currentFolderVM.IsSelected = true;
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Determines whether the Folder is loaded in the Folders U tree.
        /// </summary>
        /// <param name="aFolder">The folder to search for.</param>
        /// <returns>
        /// 	<c>true</c> if aFolder is found; otherwise, <c>false</c>.
        /// </returns>
        //-----------------------------------------------------------------------
        private bool IsLoaded(FolderViewModel aFolder)
        {
            if (aFolder == null)
            {
                return false;
            }

            // Empty segments are dropped, so leading, trailing or doubled backslashes still walk
            // the same tree levels that LoadFolders built.
            var dirNames = aFolder.ProjectPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            FolderViewModel currentFolder = TargetFolder;
            foreach (var dirName in dirNames)
            {
                // The walk stops at the first missing level, which means the folder was pruned
                // from the tree.
                currentFolder = currentFolder.Folders.FirstOrDefault(f => f.Name == dirName);
                if (currentFolder == null)
                {
                    return false;
                }
            }

            return true;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Removes the old folders and their sub folders.
        /// </summary>
        /// <param name="aCurrentFolder">The current folder.</param>
        /// <param name="aNewFolders">The a new list of folders.</param>
        //-----------------------------------------------------------------------
        private void RemoveOldFolders(
            FolderViewModel aCurrentFolder,
            IEnumerable<string> aNewFolders)
        {
            // A child folder is kept while any current directory path is its ProjectPath or lies
            // below it, so the ancestors of a still-used directory survive. The surviving folders
            // are then checked one level deeper.
            aCurrentFolder.Folders.RemoveAll(f => !aNewFolders.Any(nf => nf == f.ProjectPath || nf.StartsWith(f.ProjectPath + "\\")));

            foreach (var subFolder in aCurrentFolder.Folders)
            {
                RemoveOldFolders(subFolder, aNewFolders);
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Notifies all children folders that the underlying collection (Folders) has changed
        /// </summary>
        /// <param name="aFolders">The folders.</param>
        //-----------------------------------------------------------------------
        private void UpdateChildFolders(IEnumerable<FolderViewModel> aFolders)
        {
            foreach (var folder in aFolders)
            {
                folder.NotifyPropertyChanged("Folders");
                UpdateChildFolders(folder.Folders);
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets the project directories given a list of directory members by grouping the ProjectPaths parent folders.
        /// </summary>
        /// <param name="aDirMembers">The dir members_ property.</param>
        /// <returns></returns>
        //-----------------------------------------------------------------------
        private IEnumerable<string> GetProjectDirectories(IEnumerable<DirectoryMember> aDirMembers)
        {
            var projectDirsResult = new HashSet<string>();

            foreach (var dirMember in aDirMembers)
            {
                //new HashSet<> assure each added element will be unique 
                projectDirsResult.Add(Path.GetDirectoryName(dirMember.ProjectPath));
            }

            return projectDirsResult;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Updates the display filter.
        /// </summary>
        /// <param name="aActive">if set to <c>true</c> activate filter otherwise unsubscribe filter delegate.</param>
        //-----------------------------------------------------------------------
        public void UpdateDisplayFilter(bool aActive)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(DirectoryMembers);

            if (aActive)
            {
                // Refresh is needed so the filter just attached applies to the items already in
                // the view.
                view.Filter += FilterByFolder;
                view.Refresh();
            }
            else
            {
                view.Filter -= FilterByFolder;
            }

            // Grouping and sorting are reset on every call, whether the filter was turned on or
            // off.
            this.SetGroups();
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Refreshes the DirectoryMembers collection with the project members included in the current build
        /// </summary>
        /// <param name="aProject">The project.</param>
        //-----------------------------------------------------------------------
        private void RefreshDirMembers(IAdvinstProject aProject)
        {
            // The list is rebuilt from scratch on each files update. Members added earlier by
            // OutputGroupAdded are replaced by what the project reports.
            DirectoryMembers.Clear();

            DirectoryMembers.AddRange(GetBuildDirMembers(aProject.IniFiles).Select(f => new IniFile(f)));
            DirectoryMembers.AddRange(GetBuildDirMembers(aProject.XmlFiles).Select(f => new XmlFile(f)));
            DirectoryMembers.AddRange(GetBuildDirMembers(aProject.LibraryFiles).Select(f => new LibraryFile(f)));
            DirectoryMembers.AddRange(GetBuildDirMembers(aProject.TextUpdateFiles).Select(f => new TextUpdateFile(f)));
            DirectoryMembers.AddRange(GetBuildDirMembers(aProject.RemoveFiles).Select(f => new RemoveFile(f)));
            DirectoryMembers.AddRange(GetBuildDirMembers(aProject.TempFiles).Select(f => new RegularFile(f)));
            DirectoryMembers.AddRange(GetBuildDirMembers(aProject.Shortcuts).Select(s => new ShortcutFile(s)));

            var vsProjectOutputs = aProject.VsProjectOutputs.Select(f => new ProjectOutputFile(f));
            // These ids let plain files that are also project outputs be listed only once, as
            // outputs.
            var vsProjectOutputsIds = new HashSet<string>(vsProjectOutputs.Select(vso => vso.Id));
            DirectoryMembers.AddRange(vsProjectOutputs);

            // Regular files are added last and filtered by the output ids, so an output is never
            // listed twice.
            var files = GetBuildDirMembers(aProject.Files).Select(f => new RegularFile(f))
                .Where(f => !vsProjectOutputsIds.Contains(f.Id));
            DirectoryMembers.AddRange(files);
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets the build dir members.
        /// </summary>
        /// <typeparam name="TDirMember">The type of the file_ property.</typeparam>
        /// <param name="aDirMembers">The file_ property collection.</param>
        //-----------------------------------------------------------------------
        private IEnumerable<TDirMember> GetBuildDirMembers<TDirMember>(IEnumerable<TDirMember> aDirMembers)
            where TDirMember : IAdvinstDirMember
        {
            // Only members included in the build given by this.Object are shown, whatever the
            // project holds.
            return aDirMembers.Where(dm => dm.IsIncludedInBuild(this.Object));
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Refreshes the dir members view source.
        /// </summary>
        //-----------------------------------------------------------------------
        private void RefreshDirMembersViewSource()
        {
            CollectionViewSource.GetDefaultView(DirectoryMembers).Refresh();
        }
        #endregion

        #region Helper Methods
        //------------------------------------------------------------
        /// <summary>
        /// Sets the grouping and sorting of the directory members view.
        /// </summary>
        //------------------------------------------------------------
        private void SetGroups()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(DirectoryMembers);

            // Reset settings
            view.SortDescriptions.Clear();
            // Both lists are cleared first, so calling this again does not stack duplicate groups
            // or sorts.
            view.GroupDescriptions.Clear();

            // Items are grouped by category first and then by output group. Each group key also
            // gets a sort, so the groups appear in a stable order.
            view.GroupDescriptions.Add(new PropertyGroupDescription(GROUPSCATEGORY));
            view.SortDescriptions.Add(new SortDescription(GROUPSCATEGORY, ListSortDirection.Descending));

            view.GroupDescriptions.Add(new PropertyGroupDescription(GROUPSOUTPUT));
            view.SortDescriptions.Add(new SortDescription(GROUPSOUTPUT, ListSortDirection.Descending));

            // Inside each group, items are sorted by name, A to Z.
            view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Performs the filter operation on the given object and determines if it is included/excluded.
        /// </summary>
        /// <param name="aDirMember">The dir member.</param>
        /// <returns>
        ///   <c>true</c> if [is in selected folder] [the specified object]; otherwise, <c>false</c>.
        /// </returns>
        //-----------------------------------------------------------------------
        private bool FilterByFolder(object aDirMember)
        {
            // With no folder selected, or a non-member item, nothing passes the filter, so the
            // list is empty until a folder is picked.
            if (SelectedFolder == null || !(aDirMember is DirectoryMember))
            {
                return false;
            }
            else
            {
                // This is an exact match on the parent directory, so members of subfolders are not
                // shown under the selected folder.
                return Path.GetDirectoryName((aDirMember as DirectoryMember).ProjectPath) == SelectedFolder.ProjectPath;
            }
        }
        #endregion

        #region Commands
        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets the add output project command.
        /// </summary>
        /// <value>The add output cmd.</value>
        //-----------------------------------------------------------------------
        public ICommand AddOutputCmd
        {
            get
            {
                // A new command is returned on each get. It can run only when a project is loaded
                // and is not read-only.
                return new ViewCommand(
                    p => OpenOutputsWindow(),
                    p => Project != null && !Project.IsReadOnly);
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Opens the outputs window.
        /// </summary>
        //-----------------------------------------------------------------------
        private void OpenOutputsWindow()
        {
            // Failures while opening the dialog or applying outputs are logged and shown to the
            // user, not rethrown.
            try
            {
                using (ProjectOuputsWindow outputsWindow = new ProjectOuputsWindow(Project.OutputsManager))
                {
                    IntPtr hwnd = AdvInstAutomationUtil.GetParentHWnd(Project.ServiceProvider);
                    WindowHelper.ShowModal(outputsWindow, hwnd);

                    // DialogResult is a nullable bool, so the outputs are updated only on an
                    // explicit true. Closing or cancelling the dialog leaves the project
                    // unchanged.
                    if (outputsWindow.DialogResult == true)
                    {
                        Project.UpdateProjectOutputs(outputsWindow.SelectedProjects);
                    }
                }
            }
            catch (Exception ex)
            {
                AdvInstLogger.Error(ex);
                UiNotificationHelper.ShowError(Project.ServiceProvider, ex.Message, null);
            }
        }
        #endregion

        #region IDisposable
        //-----------------------------------------------------------------------
        /// <summary>
        /// Overriden disposing method
        /// </summary>
        /// <param name="aDispose">if set to <c>true</c> [dispose].</param>
        //-----------------------------------------------------------------------
        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);

            // The handlers are detached so the project no longer calls into this disposed view
            // model.
            if (Project != null)
            {
                Project.FilesUpdated -= OnFilesUpdated;
                Project.OutputGroupAdded -= OutputGroupAdded;
                Project.OutputGroupRemoved -= OutputGroupRemoved;
            }
        }
        #endregion
    }
}
