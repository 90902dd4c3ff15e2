/*
 * Models one selectable output group of a project as a checkbox row. Checking any group other than
 * the primary output also checks the project's primary output group, and checking the primary
 * output turns the shortcut option back on; each change raises PropertyChanged for the bound view
 * and CheckedChanged for other listeners. Equality compares only the group name, checked state and
 * shortcut flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.ProjectOutputs
{
    public class ProjectOutputGroupNode : INotifyPropertyChanged
    {
        private const string kPrimaryOutput = "PrimaryOutput";

        protected string mOutputName;
        protected bool mIsChecked;

        public List<string> Files
        {
            get;
            private set;
        }

        public ProjectNode ProjectNode
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when the project's first output group implements IVsOutputGroup2, this is the
        /// checked primary output group, and one of its files has the extension '.exe' in exactly
        /// that lowercase form; every other case gives false.
        /// </summary>
        public bool ShowCreateShortcut
        {
            get
            {
                Advinst.Interop.IVsOutputGroup2 grp = this.ProjectNode.Project.OutputGroups.FirstOrDefault() as Advinst.Interop.IVsOutputGroup2;
                if (grp == null)
                {
                    return false;
                }
                if (mOutputName == kPrimaryOutput && this.IsChecked)
                {
                    if (Files.Any(f => System.IO.Path.GetExtension(f) == ".exe"))
                    {
                        return grp != null;
                    }
                }
                return false;
            }
        }

        #region Constructors

        public ProjectOutputGroupNode(ProjectNode aProjectNode,
            string aGroupName,
            AdvinstProjectReferenceNode aProjRef)
        {
            Files = new List<string>();

            mOutputName = aGroupName;
            ProjectNode = aProjectNode;
            CreateShortcut = true;

            // Checked when the project reference already lists this group name; with no reference
            // the group starts unchecked.
            mIsChecked = aProjRef != null && aProjRef.GetOutputs().Contains(aGroupName);
        }

        /// <summary>
        /// Copies the name, checked state and shortcut flag; GetCopy uses it.
        /// </summary>
        public ProjectOutputGroupNode(ProjectOutputGroupNode aOther)
        {
            mOutputName = aOther.mOutputName;
            mIsChecked = aOther.IsChecked;
            CreateShortcut = aOther.CreateShortcut;
        }

        #endregion

        #region Properties

        public virtual bool IsChecked
        {
            get { return this.mIsChecked; }
            set
            {
                // Assigning the current value returns early, so a no-op raises no events.
                if (mIsChecked == value)
                    return;

                // Setting the primary group runs its own setter, so its notifications and
                // CheckedChanged fire before this group's. Unchecking a group never changes the
                // primary group.
                if (value && mOutputName != kPrimaryOutput)
                {
                    ProjectOutputGroupNode primaryOutputGroup =
                        ProjectNode.OutputGroupNodes.Find(p => p.mOutputName == kPrimaryOutput);

                    if (primaryOutputGroup != null && !primaryOutputGroup.IsChecked)
                    {
                       primaryOutputGroup.IsChecked = true;
                    }
                }

                if (value && mOutputName == kPrimaryOutput)
                {
                     CreateShortcut = true;
                     OnPropertyChanged("CreateShortcut");
                }

                mIsChecked = value;
                OnPropertyChanged("IsChecked");
                // ShowCreateShortcut depends on IsChecked, so the view is told to reread it too.
                OnPropertyChanged("ShowCreateShortcut");

                OnCheckedChanged();
            }
        }

        public bool CreateShortcut { get; set; }

        public string OutputName
        {
            get
            {
                return mOutputName;
            }
        }

        public string OutputNameDisplay
        {
            get 
            { 
                // Display text is looked up by the internal group name in the map shared with the
                // files and folders view.
                return Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders.FilesAndFoldersViewModel.kOutputGroupsDisplay[mOutputName]; 
            }
        }
        
        #endregion

        #region Events

        public event EventHandler CheckedChanged;
        public void OnCheckedChanged()
        {
            if (CheckedChanged != null)
                CheckedChanged(this, null);
        }

        #endregion

        #region IEquatable<ProjectOutputGroupNode> Members

        public override bool Equals(Object aOther)
        {
            var other = aOther as ProjectOutputGroupNode;
            if (other == null)
            {
                return false;
            }

            return OutputName == other.OutputName &&
            mIsChecked == other.IsChecked &&
            CreateShortcut == other.CreateShortcut;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Base groups have no publish profiles; derived group types can override this.
        /// </summary>
        public virtual bool ShowPublishProfiles
        {
            get { return false; }
        }

        /// <summary>
        /// Virtual so that ProjectNode's copy constructor gets each node's own derived type when a
        /// subclass overrides it.
        /// </summary>
        public virtual ProjectOutputGroupNode GetCopy()
        {
            return new ProjectOutputGroupNode(this);
        }

        #endregion
    }
}
