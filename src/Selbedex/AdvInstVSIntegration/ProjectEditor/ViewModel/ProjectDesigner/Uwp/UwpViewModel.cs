/*
 * View model for the UWP build page: it reports whether the current build is a UWP build, gates
 * adding one on the license and project type, and lists the desktop and server target platforms of
 * the build's UWP package. Refresh runs on construction and on each build update, rebuilding the
 * platform rows and then raising notifications for the derived flags. Each row writes edits back
 * to the package and marks the project modified, and rows notify each other on check changes so
 * the at-least-one-platform rule shows on every row. COM objects held here are released in
 * ReleaseData.
 */
using Advinst.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.Properties;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.Uwp
{
    public class UwpViewModel : BaseBuildViewModel, IDataErrorInfo
    {
        private const string kPurchasePageUrl = "https://www.advancedinstaller.com/purchase.html";
        /// <summary>
        /// Build type code compared with the type of the current build and of each project build to
        /// recognise a UWP build.
        /// </summary>
        private const int kUwpBuildType = 7;
        /// <summary>
        /// AskYesOrNo result that means the user declined; any other result continues.
        /// </summary>
        private const int kDialogResultNo = 7;
        IAdvinstCore mAdvinstCore;
        IUwpPackage mUwpPackage;
        bool mIsBuild;
        public bool IsUwpBuild
        {
            // Recomputed whenever the base Object exists; the cached field is returned while
            // Object is null.
            get 
            {
                if (Object != null)
                    mIsBuild = Object.Type == kUwpBuildType;

                return mIsBuild;
            }
        }

        protected override void RegisterProjectEvents()
        {
            base.RegisterProjectEvents();
            if (this.Id != null)
                mAdvinstCore = new AdvinstCoreClass();
        }

        protected override void ReleaseData()
        {
            base.ReleaseData();
            if (mAdvinstCore != null && Marshal.IsComObject(mAdvinstCore))
            {
                Marshal.ReleaseComObject(mAdvinstCore);
                mAdvinstCore = null;
            }

            if (mUwpPackage != null && Marshal.IsComObject(mUwpPackage))
            {
                Marshal.ReleaseComObject(mUwpPackage);
                mUwpPackage = null;
            }

            // Platform rows hold their own COM references and release them in Dispose.
            foreach (TargetPlatformViewModel platform in TargetPlatforms)
                platform.Dispose();
        }

        public bool HasLicense
        {
            get 
            {
                if (mAdvinstCore == null)
                    return false; // probably never happens

                // Any license type other than FREE counts, so EXPRESS passes here and is limited
                // separately by ReachExpressLimit.
                return AdvinstLicenseUtil.GetProjectTypeFromString(mAdvinstCore.LicenseInfo.Type) != AdvinstLicenseUtil.LicenseType.FREE;
            }
        }

        public bool ReachExpressLimit
        {
            get
            {
                if (Project == null || mAdvinstCore == null)
                    return false; // probably never happens
                
                // With an EXPRESS license the limit counts as reached once the project has at
                // least one build of the UWP type.
                return
                    AdvinstLicenseUtil.GetProjectTypeFromString(mAdvinstCore.LicenseInfo.Type) == AdvinstLicenseUtil.LicenseType.EXPRESS &&
                    Project.ProjectObject.Builds.Where(b => b.Type == kUwpBuildType).Count() > 0;
            }
        }

        public bool HasTargetPlatform
        {
            get
            {
                return TargetPlatforms.Any(tp => tp.IsChecked == true);
            }
        }

        public bool CanAddUwpBuild
        {
            get
            {
                return HasLicense && !ReachExpressLimit;
            }
        }

        #region Data
        readonly List<TargetPlatformViewModel> mTargetPlatforms = new List<TargetPlatformViewModel>();
        public List<TargetPlatformViewModel> TargetPlatforms
        {
            get
            {
                return mTargetPlatforms;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command getter returns a new command object.
        /// </summary>
        public ICommand MoreInfoCmd
        {
            get
            {
                return new ViewCommand(p => Process.Start(AppResources.InfoUwpUrl));
            }
        }

        public ICommand AddUwpCmd
        {
            get
            {
                // Enabled only while a project is loaded and not read-only.
                return new ViewCommand(p => AddBuildCmd(), p => Project != null && Project.IsReadOnly == false);
            }
        }

        public ICommand NavigateToPurchasePageCmd
        {
            get
            {
                return new ViewCommand((p => Process.Start(kPurchasePageUrl)));
            }
        }

        /// <summary>
        /// Checks run in order: no project or core throws; a FREE license shows a message and
        /// stops. An EXPRESS project that already has a UWP build stops outright under an EXPRESS
        /// license, and under any other license is upgraded to PROFESSIONAL if the user accepts. A
        /// project whose type is ordered below FREEWARE is, on acceptance, set to EXPRESS or
        /// PROFESSIONAL by the express mode flag. Only then is the build added.
        /// </summary>
        private void AddBuildCmd()
        {
            if (Project == null || mAdvinstCore == null)
                throw new Exception("Advanced Installer not available");

            var advinstLicenseType = AdvinstLicenseUtil.GetProjectTypeFromString(mAdvinstCore.LicenseInfo.Type);
            if (advinstLicenseType == AdvinstLicenseUtil.LicenseType.FREE)
            {
                UiNotificationHelper.ShowInfo(Project.ServiceProvider, AppResources.MsgProLicenseRequired);
                return;
            }

            var uwpBuildExists = Project.ProjectObject.Builds
                .Any(b => b.Type == kUwpBuildType);

            if (Project.Type == AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_EXPRESS &&
                uwpBuildExists == true)
            {
                if (advinstLicenseType == AdvinstLicenseUtil.LicenseType.EXPRESS)
                {
                    UiNotificationHelper.ShowInfo(Project.ServiceProvider, AppResources.MsgExpressLicenseUwpBuildsConstraint);
                    return;
                }
                else
                {
                    var message = string.Format("{0}\n{1}", AppResources.MsgExpressPrjUwpBuildsConstraint, AppResources.MsgUpgradeToProfessional);
                    if (UiNotificationHelper.AskYesOrNo(Project.ServiceProvider, message, null, false) == kDialogResultNo)
                        return;

                    // The type is changed before AddBuild, so the build is added to a project
                    // already of the upgraded type.
                    Project.Type = AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_PROFESSIONAL;
                }
            }
            else if (Project.Type < AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_FREEWARE)
            {
                var message = AppResources.MsgUpgradeToProfessional;
                if (UiNotificationHelper.AskYesOrNo(Project.ServiceProvider, message, null, false) == kDialogResultNo)
                    return;

                Project.Type = AdvinstLicenseUtil.RunsExpressMode ?
                               AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_EXPRESS :
                               AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_PROFESSIONAL;
            }

            // Every build added here gets the same fixed name.
            var name = "BuildUwpAppX";
            var type = kUwpBuildType;
            Project.AddBuild(name, type);
        }

        #endregion

        public UwpViewModel(IAdvinstDataProvider aDataProvider, IAdvinstBuild aBuild) : base(aDataProvider, aBuild) 
        {
            // Without a project there is no core and no platform list, so HasLicense and
            // ReachExpressLimit report false.
            if (Project != null)
            {
                mAdvinstCore = new AdvinstCoreClass();
                Refresh(aBuild);
            }
        }

        protected override void OnAipBuildUpdated(IAdvinstBuild aBuild)
        {
            base.OnAipBuildUpdated(aBuild);
            Refresh(aBuild);
        }

        private void Refresh(IAdvinstBuild aBuildObject)
        {
            // A null build keeps the current rows and raises no notifications.
            if (aBuildObject == null)
                return;

            // Rows are rebuilt before the notifications, so HasTargetPlatform is read from the new
            // rows.
            SetTargetPlatforms(aBuildObject);
            NotifyPropertyChanged("IsUwpBuild");
            NotifyPropertyChanged("ReachExpressLimit");
            NotifyPropertyChanged("HasLicense");
            NotifyPropertyChanged("CanAddUwpBuild");
            NotifyPropertyChanged("HasTargetPlatform");
        }

        void SetTargetPlatforms(IAdvinstBuild aBuildObject)
        {
            // The package reference is replaced on every refresh; the earlier one is released
            // here, and the last one in ReleaseData.
            if (mUwpPackage != null && Marshal.IsComObject(mUwpPackage))
                Marshal.ReleaseComObject(mUwpPackage);
            mUwpPackage = Project.ProjectObject.GetBuildUwpPackage(aBuildObject);
            if (mUwpPackage == null)
                return;

            // Cleared only after a package is found, so a build without one keeps the previous
            // list. The old rows release their platform objects first.
            foreach (TargetPlatformViewModel platform in TargetPlatforms)
                platform.Dispose();
            TargetPlatforms.Clear();
            // Validation callback shared by both rows: true when no platform is checked, which the
            // row's IsChecked indexer turns into an error.
            Func<bool> lRevertUncheck = () =>
            {
                return !TargetPlatforms.Any(tp => tp.IsChecked == true);
            };

            var desktopPlatform = mUwpPackage.DesktopPlatform;
            var desktopTpvm = new TargetPlatformViewModel(mDataProvider, desktopPlatform, lRevertUncheck);
            // Any property change on the row writes the platform back to the package and marks the
            // project modified, but only when both versions are valid; TargetPlatforms is raised
            // in every case so bindings on the list refresh.
            desktopTpvm.PropertyChanged += (s, pn) =>
            {
                if (desktopPlatform.MinVersion.IsValidVersion() == true && desktopPlatform.MaxVersion.IsValidVersion() == true)
                {
                    mUwpPackage.DesktopPlatform = desktopPlatform;
                    Project.IsModified = true;
                }
                NotifyPropertyChanged("TargetPlatforms");
            };
            TargetPlatforms.Add(desktopTpvm);

            var serverPlatform = mUwpPackage.ServerPlatform;
            var serverTpvm = new TargetPlatformViewModel(mDataProvider, serverPlatform, lRevertUncheck);
            // Same handling as the desktop row, for the server platform.
            serverTpvm.PropertyChanged += (s, pn) =>
            {
                if (serverPlatform.MinVersion.IsValidVersion() == true && serverPlatform.MaxVersion.IsValidVersion() == true)
                {
                    mUwpPackage.ServerPlatform = serverPlatform;
                    Project.IsModified = true;
                }
                NotifyPropertyChanged("TargetPlatforms");
            };
            TargetPlatforms.Add(serverTpvm);

            // When one row's checked state changes, the other rows re-raise IsChecked so their own
            // validation is queried again; unchecking the last checked row thus flags both rows.
            foreach (var platform in TargetPlatforms)
                platform.CheckedChanged += (s, value) =>
                {
                    foreach (var otherPlatform in TargetPlatforms)
                        if (otherPlatform != s)
                            otherPlatform.NotifyPropertyChanged("IsChecked");
                };
        }

        #region IDataErrorInfo

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Every column gets the same error while no platform is checked, so the page shows the
        /// constraint whichever field is bound.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (TargetPlatforms.Any(tp => tp.IsChecked == true) == false)
                    return AppResources.MsgUwpPlatformConstraint;

                return null;
            }
        }

        #endregion
    }
}
