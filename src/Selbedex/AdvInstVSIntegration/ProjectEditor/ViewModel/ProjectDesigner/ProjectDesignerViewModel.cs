/*
 * Backs the project designer view: it holds the list of builds and the selected build, the dialog
 * sequences, product details and the digital-signing view model, and it opens the project in the
 * external editor at the current view. Project events keep the build list and dialog sequences in
 * step with the project, and the selected build's files view is the only one with its display
 * filter on. Dispose detaches these handlers and disposes the signing view model and every build
 * view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using VsIntegration = Selbedex.AdvInstVSIntegration.VsIntegration;

using Res = Selbedex.AdvInstVSIntegration.Properties.AppResources;
using Advinst.Interop;
using System.Collections.Generic;
using System.Linq;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.Dialogs;
using Microsoft.Internal.VisualStudio.PlatformUI;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public class ProjectDesignerViewModel : AdvinstDataViewModel
    {
        /// <summary>
        /// Maps the designer's tab index to the view name passed to the external editor when
        /// EditInAipCmd runs.
        /// </summary>
        private static readonly Dictionary<int, String> IndexedViews = new Dictionary<int, string>
        {
            {0, "product"},
            {1, "digi_sign" },
            {2, "install_pars"},
            {3, "launch_conds"},
            {4, "files"},
            {5, "appx_uwp" },
            {6, "dialogs" }
        };

        private static readonly List<Int32> UwpViewsIndices = new List<Int32>
        {
            0, 3, 4
        };

        private readonly ObservableCollection<BuildViewModel> mAvailableBuilds = new ObservableCollection<BuildViewModel>();
        private BuildViewModel mSelectedBuild;
        private List<DialogSequenceVM> mDialogs = new List<DialogSequenceVM>();

        public Boolean DisplayOnlyUwpViews
        {
            // True only when a build is selected and its type is the UWP build type constant.
            get { return this.SelectedBuild != null && SelectedBuild.Type == AdvInstConsts.UWPBUILDTYPE; }
        }

        public int SelectedViewIndex { get; set; }

        public Boolean HasFloatingLicenseAcquired => mDataProvider.HasFloatingLicenseAcquired;

        public List<DialogSequenceVM> Dialogs
        {
            get {return mDialogs;}
            set
            { 
                mDialogs = value;
                this.NotifyPropertyChanged("Dialogs");
            }
        }

		public AIPProductDetails ProductDetails { get; private set; }

        public DigiSignViewModel DigiSign { get; private set; }

        public ProjectDesignerViewModel(IAdvinstDataProvider aAdvinstData)
            : base(aAdvinstData)
        {
            // Any addition or removal in the build collection is re-raised as a change of the
            // AvailableBuilds property.
            this.AvailableBuilds.CollectionChanged += (s, e) => 
                                                this.NotifyPropertyChanged("AvailableBuilds");

            this.ProductDetails = new AIPProductDetails(aAdvinstData);
            this.DigiSign = new DigiSignViewModel(aAdvinstData);

            // A build view model with no build is added and selected at once, so SelectedBuild is
            // not null before the project reports its builds.
            var build = new BuildViewModel(aAdvinstData, null);
            this.AvailableBuilds.Add(build);
            this.SelectedBuild = build;

            aAdvinstData.AdvinstStateChanging += AdvinstStateChanging;

            if (this.Project != null)
            {
                this.Project.AipBuildListUpdated += BuildsUpdated;
                this.Project.AipBuildCreated += BuildCreated;

                this.Project.DialogsUpdated += DialogsUpdated;
            }
        }

        /// <summary>
        /// The floating-license state is re-read by the view whenever the provider's state is about
        /// to change.
        /// </summary>
        private void AdvinstStateChanging(object sender, VsIntegration.StateChangedEventArgs e)
        {
            this.NotifyPropertyChanged("HasFloatingLicenseAcquired");
        }

        protected override void RegisterProjectEvents()
        {
            base.RegisterProjectEvents();

            this.Project.AipBuildListUpdated += BuildsUpdated;
            this.Project.AipBuildCreated += BuildCreated;

            this.Project.DialogsUpdated += DialogsUpdated;
        }

        /// <summary>
        /// A new list is built and assigned through the setter, so the view is always notified of
        /// the new dialog sequences.
        /// </summary>
        private void DialogsUpdated(object sender, ProjectEventArgs e)
        {
            this.Dialogs = e.Project.DialogsSequences
                        .Select(d => new DialogSequenceVM(d))
                        .ToList();
        }

        public ICommand EditInAipCmd
        {
            get
            {
                // A new command object is created on each read of this property.
                return new ViewCommand(p =>
                {
                    try
                    {
                        // Pending changes are saved first when the provider is ready and the
                        // project is writable. A failed save only shows a warning, and the editor
                        // is opened anyway.
                        if (mDataProvider.AdvinstState == ExtUtils.AIPathFromRegistry.AdvinstState.Ready
                            && !Project.IsReadOnly)
                        {
                            Project.Save();
                        }
                    }
                    catch
                    {
                        UiNotificationHelper.ShowWarning(Project.ServiceProvider, Res.ErrSaveChanges);
                    }

                    var idx = SelectedViewIndex;
                    // Index 0 is never shifted. For example, SelectedViewIndex 1 in a project
                    // without signing becomes 2 and opens "install_pars". An index with no entry
                    // opens with an empty view name.
                    if (idx > 0)
                    {
                        //there's no "Digital Signing" view if signing is not available -> shift to the next view
                        if (mDataProvider.AdvinstProject == null || mDataProvider.AdvinstProject.DigiSign == null)
                            idx++;
                    }

                    var viewToOpen = IndexedViews.ContainsKey(idx) ? IndexedViews[idx] : String.Empty;
                    AiUtils.EditInAI(this.Project.ProjectFilePath, viewToOpen);
                });
            }
        }

		public ICommand ReleaseLicenseCmd
		{
			get
			{
				return new ViewCommand(p =>
				{
                    mDataProvider.ReleaseLicense();
				});
			}
		}

        public ICommand ShowLicenseCmd
        {
            get
            {
                return new ViewCommand(p =>
                {
                    ShowLicenseInfo();
                });
            }
        }

        private void ShowLicenseInfo()
        {
            var dlgLic = new LicenseInfoWnd();
            IntPtr intPtr = AdvInstAutomationUtil.GetParentHWnd(Project.ServiceProvider);
            WindowHelper.ShowModal(dlgLic, intPtr);
        }

        /// <summary>
        /// Adds a view model for each reported build that is not yet listed and has a supported
        /// type. Then it removes and disposes every listed view model whose Id is absent from the
        /// report, and finally picks the selection again.
        /// </summary>
        void BuildsUpdated(object sender, BuildsEventArgs e)
        {
            foreach (var build in e.Builds)
            {
                var buildVM = AvailableBuilds.FirstOrDefault(b => b.Id == build.Id);
                if ((buildVM == null)
                    && AdvInstConsts.SupportedBuildTypes.Contains(build.Type))
                {
                    this.AvailableBuilds.Add(new BuildViewModel(mDataProvider, build));
                }
            }

            var buildsToRemove = this.AvailableBuilds
                                    .Where(bvm => !e.Builds.Any(b => b.Id == bvm.Id))
                                    .ToList();
            foreach (var bvm in buildsToRemove)
            {
                this.AvailableBuilds.Remove(bvm);
                bvm.Dispose();
            }

            // The previous selection is kept if its Id is still listed, otherwise the first build,
            // or null when none remain. The setter runs even when the selection is unchanged,
            // which turns its filter off and then on again.
            this.SelectedBuild = mSelectedBuild != null 
                                    && AvailableBuilds.Any(b => b.Id == mSelectedBuild.Id) 
                                    ? mSelectedBuild : 
                                        (AvailableBuilds.Count > 0 ? AvailableBuilds[0] : null);
        }

        /// <summary>
        /// A newly created build is always added and selected, without the supported-type check
        /// used by BuildsUpdated.
        /// </summary>
        void BuildCreated(object sender, AipBuildEventArgs e)
        {
            var buildVM = new BuildViewModel(mDataProvider, e.Build);
            this.AvailableBuilds.Add(buildVM);
            this.SelectedBuild = buildVM;
        }

        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);
            mDataProvider.AdvinstStateChanging -= AdvinstStateChanging;

            this.DigiSign.Dispose();
            foreach (BuildViewModel build in this.AvailableBuilds)
            {
                build.Dispose();
            }

            if (this.Project != null)
            {
                this.Project.AipBuildListUpdated -= BuildsUpdated;
                this.Project.AipBuildCreated -= BuildCreated;

                this.Project.DialogsUpdated -= DialogsUpdated;
            }
        }

        #region Binding properties
        public BuildViewModel SelectedBuild 
        { 
            get
            {
                return mSelectedBuild;
            }
            // The outgoing build's display filter is switched off before the new one's is switched
            // on, so at most one build's file view filters at a time. There is no equality check,
            // so each assignment notifies both properties.
            set
            {
                if (mSelectedBuild != null)
                {
                    mSelectedBuild.FilesAndFolders.UpdateDisplayFilter(false);
                }
                mSelectedBuild = value;
                if (value != null)
                {
                    mSelectedBuild.FilesAndFolders.UpdateDisplayFilter(true);
                }
                NotifyPropertyChanged("SelectedBuild");
                NotifyPropertyChanged("DisplayOnlyUwpViews");
            }
        }

        public ObservableCollection<BuildViewModel> AvailableBuilds
        {
            get
            {
                return mAvailableBuilds;
            }
        }
        #endregion
    }
}
