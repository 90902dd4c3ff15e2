using System;
using System.Collections.Generic;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders
{
    /// <summary>
    /// A folder of the target computer in the Files and Folders tree. Name is the folder's name in
    /// the package (APPDIR, bin, ...) and ProjectPath joins the names from below the root with '\',
    /// as in the ProjectPath of the files ("APPDIR\bin"); the root itself has an empty path.
    /// </summary>
    public class FolderViewModel : Notifiable
    {
        #region Fields

        /// <summary>
        /// The predefined folders under the target computer: folder name and display name.
        /// </summary>
        public static readonly IEnumerable<Tuple<string, string>> kDefaultFolders = new[]
        {
            Tuple.Create("APPDIR", "Application Folder"),
            Tuple.Create("SHORTCUTDIR", "Application Shortcut Folder"),
        };

        private bool mIsExpanded;
        private bool mIsSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// The new folder adds itself to its parent's folders. Without a display name the name is
        /// shown.
        /// </summary>
        public FolderViewModel(FolderViewModel aParent, string aName, string aDisplayName)
        {
            Name = aName;
            DisplayName = aDisplayName ?? aName;
            Folders = new List<FolderViewModel>();

            if (aParent == null)
            {
                ProjectPath = string.Empty;
                return;
            }
            ProjectPath = aParent.ProjectPath.Length == 0 ? aName : aParent.ProjectPath + "\\" + aName;
            aParent.Folders.Add(this);
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public string ProjectPath { get; private set; }

        public List<FolderViewModel> Folders { get; private set; }

        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                mIsExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        #endregion
    }
}
