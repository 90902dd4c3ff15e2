/*
 * Offers the folder publish profiles found in a project as a selectable output group. The
 * constructor walks the project's items recursively for .pubxml files, loads them through the
 * serializer, and reconciles them with the profile stored in the reference's first output. A copy
 * shares the same profile list instance. Equality also compares the selected profile, so a changed
 * selection can mark the node as different.
 */
using Selbedex.AdvInstVSIntegration.ExtUtils;
using EnvDTE;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.ProjectOutputs
{
    internal class PublishProjectOutputGroupNode : ProjectOutputGroupNode
    {
        private List<FolderPublishProfile> mPublishProfiles;
        private FolderPublishProfileSerializer mProfileSerializer = new FolderPublishProfileSerializer();

        public PublishProjectOutputGroupNode(IServiceProvider aServiceProvider, ProjectNode aProjectNode, string aGroupName, AdvinstProjectReferenceNode aProjRef)
            : base(aProjectNode, aGroupName, aProjRef)
        {
            mPublishProfiles = GetProjectPublishProfiles(aServiceProvider, aProjectNode.Project.Id);
            IEnumerable<string> groups = aProjRef?.GetOutputs() ?? Enumerable.Empty<string>();
            mIsChecked = false;
            // Only the first output of the reference is read; without any output there is no
            // current profile.
            CurrentProfile = groups.Any() ? mProfileSerializer.DeserializeFromOutputGroup(groups.First()) : null;
            FolderPublishProfile preferableSelected = null;
            if (CurrentProfile != null)
            {
                // Profiles are matched by Name only; if none matches, the stored profile is
                // appended so the saved choice still shows up in the list.
                preferableSelected = mPublishProfiles.FirstOrDefault(profile => profile.Name == CurrentProfile.Name);
                if (preferableSelected == null)
                {
                    mPublishProfiles.Add(CurrentProfile);
                    preferableSelected = CurrentProfile;
                }
            }
            if (preferableSelected != null)
            {
                SelectedPublishProfile = preferableSelected;
                mIsChecked = true;
            }
            else
            {
                // Fallback selection: the first discovered profile is preselected, but the node
                // stays unchecked because nothing was saved.
                if (mPublishProfiles.Any())
                {
                    SelectedPublishProfile = mPublishProfiles.First();
                }
            }
        }

        public PublishProjectOutputGroupNode(PublishProjectOutputGroupNode aNode)
            : base(aNode)
        {
            // In the copy, CurrentProfile stays null, so Equals called on a copy skips the
            // current-profile check.
            mPublishProfiles = aNode.mPublishProfiles;
            this.SelectedPublishProfile = aNode.SelectedPublishProfile;
        }

        /// <summary>
        /// The profile picker is visible only when the node is checked and at least one profile
        /// exists.
        /// </summary>
        public override bool ShowPublishProfiles { get => IsChecked && mPublishProfiles.Any(); }

        public override bool IsChecked
        {
            get => base.IsChecked;
            set
            {
                base.IsChecked = value;
                // ShowPublishProfiles depends on IsChecked, so the binding must be told to refresh
                // it whenever the check state changes.
                OnPropertyChanged("ShowPublishProfiles");
            }
        }

        public override bool Equals(object aOther)
        {
            if (base.Equals(aOther))
            {
                // If a saved profile exists and the selection differs from it, this branch is
                // skipped and the result is false, even against an identical node.
                if (CurrentProfile == null || CurrentProfile.Equals(SelectedPublishProfile))
                {
                    // The reference comparison covers the case where both selections are null;
                    // otherwise value equality decides.
                    return SelectedPublishProfile == ((PublishProjectOutputGroupNode) aOther).SelectedPublishProfile ||
                        (SelectedPublishProfile != null && SelectedPublishProfile.Equals(((PublishProjectOutputGroupNode) aOther).SelectedPublishProfile));
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Profile fields are left out of the hash; any nodes equal here have already passed
            // base.Equals.
            return base.GetHashCode();
        }

        public FolderPublishProfile SelectedPublishProfile { get; set; }

        public string SelectedPublishProfileSerialized
        {
            get
            {
                if (SelectedPublishProfile == null)
                {
                    // An empty string stands for "no profile selected" in the serialized form.
                    return string.Empty;
                }
                return mProfileSerializer.SerializeForProjectReference(SelectedPublishProfile);
            }
        }

        public FolderPublishProfile CurrentProfile { get; private set; }

        public IEnumerable<FolderPublishProfile> PublishProfiles { get => mPublishProfiles; }

        public override ProjectOutputGroupNode GetCopy()
        {
            return new PublishProjectOutputGroupNode(this);
        }

        private List<FolderPublishProfile> GetProjectPublishProfiles(IServiceProvider aServiceProvider, string aProjectId)
        {
            // If the project cannot be found or has no hierarchy, the result is an empty list
            // rather than null, so later Any and Add calls still work.
            Project project = AdvInstAutomationUtil.FindProjectById(aServiceProvider, aProjectId);
            if (project == null)
            {
                return new List<FolderPublishProfile>();
            }

            if (AdvInstAutomationUtil.GetProjectHierarchy(aServiceProvider, project) == null)
            {
                return new List<FolderPublishProfile>();
            }

            List<string> files = new List<string>();
            foreach (object item in project.ProjectItems)
            {
                files.AddRange(GetProjectPublishProfilesItems(item as ProjectItem));
            }

            // Files that the serializer cannot load come back as null and are dropped.
            return files.Select(file => mProfileSerializer.LoadFromFile(file, "", "")).Where(profile => profile != null).ToList();
        }

        private IEnumerable<string> GetProjectPublishProfilesItems(ProjectItem aRoot)
        {
            if (aRoot == null)
            {
                return Enumerable.Empty<string>();
            }

            if (IsPublishProfile(aRoot))
            {
                // EnvDTE's FileNames is 1-based, so index 1 is the item's single file path.
                return new List<string>() { aRoot.FileNames[1] };
            }

            List<string> result = new List<string>();
            foreach (object item in aRoot.ProjectItems)
            {
                result.AddRange(GetProjectPublishProfilesItems(item as ProjectItem));
            }
            return result;
        }

        private bool IsPublishProfile(ProjectItem aProjectItem)
        {
            // The extension test is an exact, case-sensitive match, and items backed by more than
            // one file are excluded.
            return System.IO.Path.GetExtension(aProjectItem.Name) == ".pubxml" && aProjectItem.FileCount == 1;
        }
    }
}
