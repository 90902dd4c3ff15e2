/*
 * Edits the project's digital-signing settings through bindable properties and writes them back.
 * LoadData reads the project's signature object into the fields whenever the project raises its
 * signing-updated event. CommitChanges writes the fields back to that object just before the
 * project is saved. Certificate sources are stored as separate flags: loading clears them all and
 * sets the one the project names, and committing writes whichever flags are set. Every property
 * change marks the data provider as modified, except while mDisableModifiedEvent is set, which
 * LoadData does so that filling the fields from the project does not count as an edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Wpf = System.Windows;
using Com = System.Runtime.InteropServices.Marshal;

using Selbedex.AdvInstVSIntegration.ExtUtils;
using VsIntegration = Selbedex.AdvInstVSIntegration.VsIntegration;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.DigiSign;
using Res = Selbedex.AdvInstVSIntegration.Properties.AppResources;
using Advinst.Interop;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public class DigiSignViewModel : AdvinstDataViewModel
    {
        /// <summary>
        /// Open-file dialog filter made of label|pattern pairs; the first entry matches all three
        /// extensions at once.
        /// </summary>
        private const string kCertFilter = "All Supported Files|*.cer;*.pfx;*.p12|"
                                              + "X509 Certificates (*.cer)|*.cer|"
                                              + "Personal Information Exchange PKCS #12 Certificate (*.pfx)|*.pfx|"
                                              + "Personal Information Exchange PKCS #12 Certificate (*.p12)|*.p12";
        private bool mIsEnabled;
        /// <summary>
        /// The store source starts selected, so HasLocalCertificate is true before any data is
        /// loaded.
        /// </summary>
        private bool mIsFromStore = true;
        private bool mIsFromDisk;
        private bool mIsFromAzure;
        private bool mIsFromDeviceGuard;
        private bool mIsTrustedSigning;
        private List<CertificateViewModel> mCertificates = new List<CertificateViewModel>();
        private CertificateViewModel mSelectedCertificate;
		private string mCertificateFile = String.Empty;
        private bool mIsAutoPassword;
        private string mPassword = String.Empty;
        private string mTenantId = String.Empty;
        private string mAppId = String.Empty;
        private string mVaultName = String.Empty;
        private string mCertificateName = String.Empty;
        private string mCertificateVersion = String.Empty;
        private string mTrustedEndPoint = String.Empty;
        private string mTrustedAccountName = String.Empty;
        private string mTrustedCertName  = String.Empty;
        private string mTrustedCorrelationId = String.Empty;
        private string mDescription = string.Empty;
        private string mDescriptionUrl = string.Empty;
        private List<string> mTimestampServices = new List<string>();
        private string mTimestampService = String.Empty;
        private uint mTimestampDelay;
        private bool mEnablePatch;

        /// <summary>
        /// One dialog instance is shared by the IsFromDisk setter and BrowseCertFileCmd, so both
        /// start from the same folder and filter.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog mPickCertFileDialog;
        /// <summary>
        /// Set by LoadData while it copies project values into properties, so OnPropertyChanged
        /// does not flag the project as modified during a load.
        /// </summary>
        private bool mDisableModifiedEvent;

        #region BindToView
        public bool IsEnabled
        {
            get
            {
                return this.mIsEnabled;
            }
            // Only a change to true can prompt. When the project's license type value is below 2,
            // the user is asked to upgrade. No leaves signing off and Yes raises the project to
            // professional. The setter also runs from LoadData, so loading a project with signing
            // on can show this prompt.
            set
            {
                if (mIsEnabled == value)
                {
                    return;
                }

                bool enableSigning = value;
                if (value && mDataProvider != null && mDataProvider.AdvinstProject != null)
                {
                    if ((int)mDataProvider.AdvinstProject.Type < 2)
                    {
                        string msg = Selbedex.AdvInstVSIntegration.Properties.AppResources.MsgUpgradeToProfessional;
                        if (ViewDialogResult.No ==
                            Selbedex.AdvInstVSIntegration.ExtUtils.UiNotificationHelper.AskYesOrNo(Project.ServiceProvider,
                                                                                                msg))
                        {
                            enableSigning = false;
                        }
                        else
                        {
                            mDataProvider.AdvinstProject.Type = AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_PROFESSIONAL;
                        }
                    }
                }

                mIsEnabled = enableSigning;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// True only when the project exposes a trusted-signing object; LoadData and CommitChanges
        /// check it before they touch that object, and the view is notified of it at the end of
        /// each load.
        /// </summary>
        public bool SupportsTrustedSigning
        {
            get
            {
                return this.mDataProvider != null && mDataProvider.AdvinstProject != null
                       && mDataProvider.AdvinstProject.DigiSignTrustedSigning != null;
            }
        }

        public bool IsFromStore
        {
            get
            {
                return this.mIsFromStore;
            }
            set
            {
                if (mIsFromStore == value)
                {
                    return;
                }

                mIsFromStore = value;
                NotifyPropertyChanged("IsFromStore");
                NotifyPropertyChanged("HasLocalCertificate");
            }
        }

        public bool IsFromDisk
        {
            get
            {
                return this.mIsFromDisk;
            }
            // There is no equality check. Setting true always opens the file picker, and
            // cancelling leaves the flag unchanged. Setting false skips the dialog. LoadData
            // assigns the backing field directly for that reason, so that loading does not open a
            // dialog.
            set
            {
                if (value)
                {
                    var result = mPickCertFileDialog.ShowDialog();
                    if (result != DialogResult.OK)
                    {
                        return;
                    }

                    // Assigning the file clears the password and switches back to manual password
                    // entry, through the CertificateFile setter.
                    CertificateFile = mPickCertFileDialog.FileName;
                }

                mIsFromDisk = value;
                NotifyPropertyChanged("IsFromDisk");
                NotifyPropertyChanged("HasLocalCertificate");
            }
        }

        public bool IsFromAzure
        {
            get
            {
                return this.mIsFromAzure;
            }
            set
            {
                if (mIsFromAzure == value)
                {
                    return;
                }

                mIsFromAzure = value;
                NotifyPropertyChanged("IsFromAzure");
                NotifyPropertyChanged("HasLocalCertificate");
            }
        }

        public bool IsFromDeviceGuard
        {
            get
            {
                return this.mIsFromDeviceGuard;
            }
            set
            {
                if (mIsFromDeviceGuard == value)
                {
                    return;
                }

                mIsFromDeviceGuard = value;
                NotifyPropertyChanged("IsFromDeviceGuard");
                NotifyPropertyChanged("HasLocalCertificate");
            }
        }

        public bool IsTrustedSigning
        {
            get
            {
                return this.mIsTrustedSigning;
            }
            set
            {
                if (mIsTrustedSigning == value)
                {
                    return;
                }

                mIsTrustedSigning = value;
                NotifyPropertyChanged("IsTrustedSigning");
                NotifyPropertyChanged("HasLocalCertificate");
            }
        }

        public List<CertificateViewModel> Certificates
        {
            get
            {
                return this.mCertificates;
            }
            set
            {
                if (this.mCertificates == value)
                {
                    return;
                }

                mCertificates = value;
                NotifyPropertyChanged("Certificates");
            }
        }

        public CertificateViewModel SelectedCertificate
        {
            get
            {
                return this.mSelectedCertificate;
            }
            set
            {
                if (mSelectedCertificate == value)
                {
                    return;
                }

                mSelectedCertificate = value;
                NotifyPropertyChanged("SelectedCertificate");
            }
        }

        public String CertificateFile
        {
            get
            {
                return this.mCertificateFile;
            }
            // Changing the file resets the password state, so a password typed for the old file is
            // never kept for the new one. A caller that restores a saved password must set it
            // after this property, as LoadData does.
            set
            {
                if (mCertificateFile == value)
                {
                    return;
                }

                mCertificateFile = value;
                Password = string.Empty;
                IsManualPassword = true;
                NotifyPropertyChanged("CertificateFile");
            }
        }

		/// <summary>
		/// Starts true to match the manual-entry default that the CertificateFile setter restores.
		/// No code here sets it back to false, and CommitChanges looks only at IsAutoPassword.
		/// </summary>
		private bool mIsManualPassword = true;
		public bool IsManualPassword
		{
			get
			{
				return this.mIsManualPassword;
			}
			set
			{
				if (mIsManualPassword == value)
				{
					return;
				}

				mIsManualPassword = value;
				NotifyPropertyChanged("IsManualPassword");
			}
		}

        public bool IsAutoPassword
        {
            get
            {
                return this.mIsAutoPassword;
            }
            set
            {
                if (mIsAutoPassword == value)
                {
                    return;
                }

                mIsAutoPassword = value;
                NotifyPropertyChanged("IsAutoPassword");
            }
        }

        public string Password
        {
            get
            {
                return this.mPassword;
            }
            set
            {
                if (mPassword == value)
                {
                    return;
                }

                mPassword = value;
                NotifyPropertyChanged("Password");
            }
        }

        public string TenantId
        {
            get
            {
                return this.mTenantId;
            }
            set
            {
                if (mTenantId == value)
                {
                    return;
                }

                mTenantId = value;
                NotifyPropertyChanged("TenantId");
            }
        }

        public string AppId
        {
            get
            {
                return this.mAppId;
            }
            set
            {
                if (mAppId == value)
                {
                    return;
                }

                mAppId = value;
                NotifyPropertyChanged("AppId");
            }
        }

        public string VaultName
        {
            get
            {
                return this.mVaultName;
            }
            set
            {
                if (mVaultName == value)
                {
                    return;
                }

                mVaultName = value;
                NotifyPropertyChanged("VaultName");
            }
        }

        public string CertificateName
        {
            get
            {
                return this.mCertificateName;
            }
            set
            {
                if (mCertificateName == value)
                {
                    return;
                }

                mCertificateName = value;
                NotifyPropertyChanged("CertificateName");
            }
        }

        public string CertificateVersion
        {
            get
            {
                return this.mCertificateVersion;
            }
            set
            {
                if (mCertificateVersion == value)
                {
                    return;
                }

                mCertificateVersion = value;
                NotifyPropertyChanged("CertificateVersion");
            }
        }

        public string TrustedEndPoint
        {
            get
            {
                return this.mTrustedEndPoint;
            }
            set
            {
                if (mTrustedEndPoint == value)
                {
                    return;
                }

                mTrustedEndPoint = value;
                NotifyPropertyChanged("TrustedEndPoint");
            }
        }

        public string TrustedAccountName
        {
            get
            {
                return this.mTrustedAccountName;
            }
            set
            {
                if (mTrustedAccountName == value)
                {
                    return;
                }

                mTrustedAccountName = value;
                NotifyPropertyChanged("TrustedAccountName");
            }
        }

        public string TrustedCertName
        {
            get
            {
                return this.mTrustedCertName;
            }
            set
            {
                if (mTrustedCertName == value)
                {
                    return;
                }

                mTrustedCertName = value;
                NotifyPropertyChanged("TrustedCertName");
            }
        }

        public string TrustedCorrelationId
        {
            get
            {
                return this.mTrustedCorrelationId;
            }
            set
            {
                if (mTrustedCorrelationId == value)
                {
                    return;
                }

                mTrustedCorrelationId = value;
                NotifyPropertyChanged("TrustedCorrelationId");
            }
        }

        public string Description
        {
            get
            {
                return this.mDescription;
            }
            set
            {
                if (mDescription == value)
                {
                    return;
                }

                mDescription = value;
                NotifyPropertyChanged("Description");
            }
        }

        public string DescriptionUrl
        {
            get
            {
                return this.mDescriptionUrl;
            }
            set
            {
                if (mDescriptionUrl == value)
                {
                    return;
                }

                mDescriptionUrl = value;
                NotifyPropertyChanged("DescriptionUrl");
            }
        }

        public List<string> TimestampServices
        {
            get
            {
                return this.mTimestampServices;
            }
            set
            {
                if (this.mTimestampServices == value)
                {
                    return;
                }

                mTimestampServices = value;
                NotifyPropertyChanged("TimestampServices");
            }
        }

        public string TimestampService
        {
            get
            {
                return this.mTimestampService;
            }
            set
            {
                if (mTimestampService == value)
                {
                    return;
                }

                mTimestampService = value;
                NotifyPropertyChanged("TimestampService");
            }
        }

        public uint TimestampDelay
        {
            get
            {
                return this.mTimestampDelay;
            }
            set
            {
                if (mTimestampDelay == value)
                {
                    return;
                }

                mTimestampDelay = value;
                NotifyPropertyChanged("TimestampDelay");
            }
        }

        public bool EnablePatch
        {
            get
            {
                return this.mEnablePatch;
            }
            set
            {
                if (mEnablePatch == value)
                {
                    return;
                }

                mEnablePatch = value;
                NotifyPropertyChanged("EnablePatch");
            }
        }

        /// <summary>
        /// Disk or store counts as local. Timestamp delay and patch elevation are read and written
        /// only in that case, in both LoadData and CommitChanges.
        /// </summary>
        public bool HasLocalCertificate => IsFromDisk || IsFromStore;
        #endregion

        #region BindToCommand
        public System.Windows.Input.ICommand BrowseCertFileCmd { get; private set; }
        public System.Windows.Input.ICommand CreateCertificateCmd { get; private set; }
        #endregion

        public DigiSignViewModel(IAdvinstDataProvider aDataProvider)
            : base(aDataProvider)
        {
            // Any property change, including the extra notifications raised by setters, marks the
            // provider modified unless a load is in progress.
            this.PropertyChanged += OnPropertyChanged;

            this.mPickCertFileDialog = new OpenFileDialog() { Multiselect = false, Filter = kCertFilter };

            // Unlike the IsFromDisk setter, this only replaces the file and leaves the source
            // flags as they are.
            this.BrowseCertFileCmd = new ViewCommand(p => {
                var result = mPickCertFileDialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    CertificateFile = mPickCertFileDialog.FileName;
                }
            });

            // Creates a certificate through the project's signature object, puts its view model
            // first in the list and selects it. The row counts only when the dialog returns true.
            // A closed or cancelled dialog (null or false) does nothing.
            this.CreateCertificateCmd = new ViewCommand(p => {
                var createDigiCertWnd = new CreateDigiCertWnd();

                if (createDigiCertWnd.ShowDialog().GetValueOrDefault())
                {
                    var cert = mDataProvider.AdvinstProject.DigiSign.CreateCertificate(createDigiCertWnd.Subject, createDigiCertWnd.FriendlyName);

                    var newItem = new CertificateViewModel(cert);
                    this.Certificates.Insert(0, newItem);
                    // Certificates is a plain List, so Insert raises no change notification; it is
                    // raised explicitly to refresh the view.
                    NotifyPropertyChanged("Certificates");
                    this.SelectedCertificate = newItem;
                }
            });

            // Signing data reaches this view model only through these two events: a project update
            // reloads the fields, and a save commits them.
            if ((mDataProvider != null) && (mDataProvider.AdvinstProject != null))
            {
                mDataProvider.AdvinstProject.BeforeProjectSave 
                    += BeforeProjectSave;
                mDataProvider.AdvinstProject.DigiSignUpdated
                    += OnDigiSignUpdated;
            }
        }

        /// <summary>
        /// Attaches the same two project handlers as the constructor, under the same null checks.
        /// </summary>
        protected override void RegisterProjectEvents()
        {
            if ((mDataProvider != null) && (mDataProvider.AdvinstProject != null))
            {
                mDataProvider.AdvinstProject.BeforeProjectSave
                    += BeforeProjectSave;
                mDataProvider.AdvinstProject.DigiSignUpdated
                    += OnDigiSignUpdated;
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (mDataProvider != null && !mDisableModifiedEvent)
            {
                mDataProvider.IsModified = true;
            }
        }

        /// <summary>
        /// Detaches the self-subscription and the project handlers. Unlike the constructor, this
        /// only checks AdvinstProject and does not null-check mDataProvider.
        /// </summary>
        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);

            this.PropertyChanged -= OnPropertyChanged;

            if (mDataProvider.AdvinstProject != null)
            {
                mDataProvider.AdvinstProject.BeforeProjectSave
                    -= BeforeProjectSave;
                mDataProvider.AdvinstProject.DigiSignUpdated
                    -= OnDigiSignUpdated;
            }
        }

        void OnDigiSignUpdated(object sender, ProjectEventArgs e)
        {
            this.LoadData();
        }

        /// <summary>
        /// Runs before every project save. An exception from CommitChanges, such as the one for a
        /// store source with no selected certificate, is raised inside the save event.
        /// </summary>
        void BeforeProjectSave(object sender, ProjectSavedEventArgs e)
        {
            if (mDataProvider.AdvinstProject == null)
                return;
            // store current data into the project file
            this.CommitChanges();
        }

        /// <summary>
        /// Rebuilds every property from the project's signature object. With no signature object it
        /// returns before touching the modified flag. With signing disabled it stops after the
        /// certificate list, the enabled flag and the timestamp services, leaving all other fields
        /// as they were.
        /// </summary>
        void LoadData()
        {
            IDigitalSignature digiSign = mDataProvider.AdvinstProject.DigiSign;
            if (digiSign == null)
            {
                return;
            }

            mDisableModifiedEvent = true;

            object[] certs = digiSign.Certificates;
            var certItems = new List<CertificateViewModel>();
            // Each certificate is wrapped in a view model, and then its COM reference is released
            // so that none is held beyond the loop.
            foreach (var item in certs)
            {
                var cert = item as IDigitalCertificate;
                var certItem = new CertificateViewModel(cert);

                certItems.Add(certItem);
                Com.ReleaseComObject(item);
                Com.ReleaseComObject(cert);
                Com.CleanupUnusedObjectsInCurrentContext();
            }
            // Replacing the list (not filling it in place) raises the notification for the whole
            // collection. The first certificate, or null for an empty list, becomes the default
            // selection.
            this.Certificates = certItems;
            this.SelectedCertificate = Certificates.FirstOrDefault();
            this.IsEnabled = digiSign.EnableSigning;
            TimestampServices = new List<string>(digiSign.PredefinedTimestampServices);
            // Defaults to the first predefined service. When signing is enabled, this is replaced
            // below by the project's own URL.
            TimestampService = TimestampServices.FirstOrDefault();
            if (!digiSign.EnableSigning)
            {
                // The early-return path must clear the suppression flag as well, or every later
                // user edit would stop marking the project modified.
                mDisableModifiedEvent = false;
                this.NotifyPropertyChanged("SupportsTrustedSigning");
                return;
            }


            // Only the project's source stays selected; the store is no longer on by default.
            this.IsFromStore = false;
            // All flags are cleared so that only the source selected by the switch stays on. A
            // cleared disk flag does not open the file dialog.
            this.IsFromDisk = false;
            this.IsFromAzure = false;
            this.IsFromDeviceGuard = false;
            this.IsTrustedSigning = false;

            switch (digiSign.CertificateSource)
            {
                case CertificateSource.certsrousrNone:
                    this.IsFromStore = false;
                    this.IsFromDisk = false;
                    this.IsFromAzure = false;
                    this.IsFromDeviceGuard = false;
                    this.IsTrustedSigning = false;
                    break;
                // The project's store certificate is matched by thumbprint. If it is not in the
                // enumerated list, it is added at the front, so that the selection always points
                // to an item that the list contains.
                case CertificateSource.certsrcUsrSelStore:
                    IsFromStore = true;

                    if (digiSign.StoreCertificate != null)
                    {
                        var storeCert = Certificates.FirstOrDefault(cert => cert.Thumbprint == digiSign.StoreCertificate.Thumbprint);

                        if (storeCert == null)
                        {
                            storeCert = new CertificateViewModel(digiSign.StoreCertificate);
                            this.Certificates.Insert(0, storeCert);
                        }

                        SelectedCertificate = storeCert;
                    }
                    break;
                case CertificateSource.certsrcUsrSelFile:
                    // The backing field is set directly so the IsFromDisk setter does not open the
                    // file picker during a load.
                    mIsFromDisk = true;
                    NotifyPropertyChanged("IsFromDisk");

                    // The file must be set before the password fields, because the CertificateFile
                    // setter clears the password. A saved non-empty password turns on automatic
                    // password mode.
                    CertificateFile = digiSign.CertificateFile;
                    IsAutoPassword = !string.IsNullOrEmpty(digiSign.Password);
                    Password = digiSign.Password;
                    break;
                case CertificateSource.certsrcAzure:
                    IsFromAzure = true;

                    TenantId = digiSign.AzureTenantID;
                    AppId = digiSign.AzureAppID;
                    VaultName = digiSign.AzureVaultName;
                    CertificateName = digiSign.AzureCertificateName;
                    CertificateVersion = digiSign.AzureCertificateVersion;
                    break;
                case CertificateSource.certsrcDeviceGuard:
                    IsFromDeviceGuard = true;
                    break;
                case CertificateSource.certsrcTrustedSigning:
                    IsTrustedSigning = true;
                    // The trusted-signing fields are read only when the project exposes that
                    // object; otherwise the flag is set and the fields keep their previous values.
                    if (SupportsTrustedSigning)
                    {
                        var trustedSigning = mDataProvider.AdvinstProject.DigiSignTrustedSigning;
                        TrustedEndPoint = trustedSigning.TrustedSignerEndPoint;
                        TrustedAccountName = trustedSigning.TrustedSignerAccountName;
                        TrustedCertName = trustedSigning.TrustedSignerCertName;
                        TrustedCorrelationId = trustedSigning.TrustedSignerCorrelationID;
                    }
                    break;
                default:
                    break;
            }
            
            Description = digiSign.Description;
            DescriptionUrl = digiSign.DescriptionURL;
            // Overrides the first-service default chosen above with the URL stored in the project.
            TimestampService = digiSign.TimestampServiceURl;
            if (HasLocalCertificate)
            {
                TimestampDelay = digiSign.TimestampDelayMs;
                EnablePatch = digiSign.EnableInstallingPatcheshWithoutElevation;
            }

            Com.CleanupUnusedObjectsInCurrentContext();

            // Edits are tracked again only after every property has been filled, and the view then
            // re-reads SupportsTrustedSigning for the loaded project.
            mDisableModifiedEvent = false;
            NotifyPropertyChanged("SupportsTrustedSigning");
        }

        /// <summary>
        /// Writes the view model back into the project's signature object. The enabled flag is
        /// always written, and with signing off nothing else is. Each source flag is checked on its
        /// own. The store and disk blocks go through setter methods. The Azure, Device Guard and
        /// trusted-signing blocks set CertificateSource directly, so if several flags were on, the
        /// last block's source would remain.
        /// </summary>
        void CommitChanges()
        {
            IDigitalSignature digiSign = mDataProvider.AdvinstProject.DigiSign;
            if (digiSign == null)
            {
                return;
            }

            digiSign.EnableSigning = IsEnabled;

            if (!IsEnabled)
            {
                return;
            }

            if (IsFromStore)
            {
                if (this.SelectedCertificate == null)
                {
                    // The store source needs a selection; this aborts the commit and, through
                    // BeforeProjectSave, the save.
                    throw new System.Exception("No certificate selected");
                }

                var certs = digiSign.Certificates;

                IDigitalCertificate foundCert = null;
                // Certificates are matched by thumbprint. Each non-matching COM object is released
                // at once. The match is released after it has been handed to the project.
                foreach (var item in certs)
                {
                    var cert = item as IDigitalCertificate;
                    if (cert.Thumbprint == SelectedCertificate.Thumbprint)
                    {
                        foundCert = cert;
                    }
                    else
                    {
                        Com.ReleaseComObject(cert);
                    }
                }
                // If the selected thumbprint is no longer among the project's certificates, no
                // store certificate is written.
                if (foundCert != null)
                {
                    digiSign.SetUseFromPersonalCertificate(foundCert);
                    Com.ReleaseComObject(foundCert);
                }
            }

            if (IsFromDisk)
            {
                // The password mode is set before the file is assigned. Automatic mode stores the
                // typed password, and manual mode stores none.
                if (this.IsAutoPassword)
                {
                    digiSign.SetCertificatePasswordAutomatically(Password);
                }
                else
                {
                    digiSign.SetCertificatePasswordManually();
                }

                digiSign.SetUseFileFromDisk(CertificateFile);
            }

            if (IsFromAzure)
            {
                digiSign.CertificateSource = CertificateSource.certsrcAzure;

                digiSign.AzureTenantID = TenantId;
                digiSign.AzureAppID = AppId;
                digiSign.AzureVaultName = VaultName;
                digiSign.AzureCertificateName = CertificateName;
                digiSign.AzureCertificateVersion = CertificateVersion;
            }

            if (IsFromDeviceGuard)
            {
                digiSign.CertificateSource = CertificateSource.certsrcDeviceGuard;
            }

            if (IsTrustedSigning)
            {
                digiSign.CertificateSource = CertificateSource.certsrcTrustedSigning;

                // As in LoadData, the fields are written only when the project has the object.
                if (SupportsTrustedSigning)
                {
                    var trustedSigning = mDataProvider.AdvinstProject.DigiSignTrustedSigning;
                    trustedSigning.TrustedSignerEndPoint = TrustedEndPoint;
                    trustedSigning.TrustedSignerAccountName = TrustedAccountName;
                    trustedSigning.TrustedSignerCertName = TrustedCertName;
                    trustedSigning.TrustedSignerCorrelationID = TrustedCorrelationId;
                }
            }

            digiSign.Description = Description;
            digiSign.DescriptionURL = DescriptionUrl;
            digiSign.TimestampServiceURl = TimestampService;
            if (HasLocalCertificate)
            {
                digiSign.TimestampDelayMs = TimestampDelay;
                digiSign.EnableInstallingPatcheshWithoutElevation = EnablePatch;
            }
        }
    }
}
