/*
 * Shows product-level details of the project as property grid rows: name, version, manufacturer,
 * Add or Remove Programs support info, control-panel icon, and product and upgrade codes. Each
 * getter pulls the current value from the project by its Windows Installer property name into a
 * backing field. When there is no project, the getter returns the field's default or the last
 * value read instead. Each setter stores the value locally, writes it to the project when one
 * exists, and then raises a change notification for the grid. Refresh runs once in the constructor
 * and again on every ProductDetailsUpdated event.
 */
using Advinst.Interop;
using System;
using System.ComponentModel;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public class AIPProductDetails: AdvinstPropertyGridViewModel
    {
        /// <summary>
        /// Refresh at construction makes the grid read every property once, so the rows start out
        /// showing the project's values rather than the defaults.
        /// </summary>
        public AIPProductDetails(IAdvinstDataProvider aDataProvider) : base(aDataProvider)
        {
            Refresh();
        }

        protected override void RegisterProjectEvents()
        {
            base.RegisterProjectEvents();

            // Edits made elsewhere in the project raise ProductDetailsUpdated, and the handler
            // refreshes the whole grid; Dispose removes the handler again.
            Project.ProductDetailsUpdated += ProductDetailsUpdated;
        }

        #region PrivateImplementation
        /// <summary>
        /// These three defaults are shown only while no project is loaded; after the first read
        /// from a project, each field holds the project's value instead.
        /// </summary>
        private string mProductName = "Your Application";
        private string mProductVersion = "1.0.0";
        private string mCompanyName = "Your Company";
        /// <summary>
        /// Support fields default to empty, so the grid shows blank rows when there is no project.
        /// </summary>
        private string mProductUrl = string.Empty;
        private string mUpdateUrl = string.Empty;
        private string mSupportUrl = string.Empty;
        private string mSupportPhone = string.Empty;
        private string mContact = string.Empty;
        private string mComments = string.Empty;
        private string mCPanelIconPath = string.Empty;
        private string mProductCode = string.Empty;
        private string mUpgradeCode = string.Empty;

        private void ProductDetailsUpdated(object sender, ProjectEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// The field is passed by ref so a read can update the cache in place. Without a project it
        /// is left as it was, and the getter returns the previous or default value. With a project
        /// it is overwritten by whatever the project returns, including an empty string.
        /// </summary>
        private void GetValueSafe(ref string aViewValue, string aAdvinstPropName)
        {
            if (Project != null)
            {
                aViewValue = Project.GetProperty(aAdvinstPropName);
            }
        }

        /// <summary>
        /// The local field is set first, so the grid shows the new value even without a project;
        /// the project is written only when one exists.
        /// </summary>
        private void SetValueSafe(ref string aViewValue, string aAdvinstPropName, string aNewValue)
        {
            aViewValue = aNewValue;

            if (Project != null)
            {
                Project.SetProperty(aAdvinstPropName, aNewValue);
            }
        }

        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);

            if (Project != null)
            {
                // Removes the handler added in RegisterProjectEvents, so a disposed view model
                // stops refreshing.
                Project.ProductDetailsUpdated -= ProductDetailsUpdated;
            }
        }
        #endregion //PrivateImplementation

        #region PublicInterface

        #region ProductDetails
        [Browsable(true)]
        [Category("Product Details")]
        [ReadOnly(false)]
        [DisplayName("Product Name")]
        [Description("The complete name of your application. This field is of PseudoFormatted Type\r\n"
            + "and can be edited with Smart Edit Control in full Advanced Installer.\r\n"
            + "The value in this field is stored in the ProductName property and it can be localized.")]
        public string ProductName
        {
            get
            {
                GetValueSafe(ref mProductName, "ProductName");
                return mProductName;
            }

            set
            {
                // The value is written to the project before the grid is notified, so the re-read
                // that follows the notification returns the stored value.
                SetValueSafe(ref mProductName, "ProductName", value);
                NotifyPropertyChanged("ProductName");
            }
        }

        [Browsable(true)]
        [Category("Product Details")]
        [ReadOnly(false)]
        [DisplayName("Product Version")][VersionValidation]
        [Description("The application version. A version string has the format \"x.y.z\" where x, y and z are numbers.\r\n"
            + "Windows Installer actually allows 4 numbers in the string, but the last one is ignored when\r\n"
            + "comparing versions. The maximum acceptable version string is \"255.255.65535.65535\".\r\n"
            + "The following are examples of valid version strings: \"3\", \"2.0\", \"2.11\", \"5.10.5\".")]
        public string ProductVersion
        {
            get
            {
                // Checked by the VersionValidation attribute; the description allows up to four
                // parts, for example "5.10.5" or "255.255.65535.65535".
                GetValueSafe(ref mProductVersion, "ProductVersion");
                return mProductVersion;
            }

            set
            {
                SetValueSafe(ref mProductVersion, "ProductVersion", value);

                NotifyPropertyChanged("ProductVersion");
                // ProductCode is also announced, so the grid reads it from the project again after
                // a version change and shows whatever product code the project then holds.
                NotifyPropertyChanged("ProductCode");
            }
        }

        [Browsable(true)]
        [Category("Product Details")]
        [ReadOnly(false)]
        [DisplayName("Company Name")]
        [Description("The full name of your company. This field is of PseudoFormatted Type and can be edited with\r\n"
            + "Smart Edit Control in full Advanced Installer. The value in this field is stored in the Manufacturer property and it can be localized.")]
        public string CompanyName
        {
            get
            {
                // The grid row is named Company Name, but the value is stored in the project's
                // Manufacturer property.
                GetValueSafe(ref mCompanyName, "Manufacturer");
                return mCompanyName;
            }

            set
            {
                SetValueSafe(ref mCompanyName, "Manufacturer", value);
                NotifyPropertyChanged("CompanyName");
            }
        }
        #endregion //ProductDetails

        #region ProductSupInfo
        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Product Url")]
        [Description("The application's home page URL.")]
        public string ProductUrl
        {
            get
            {
                // Support info maps to the Windows Installer ARP properties shown in Add or Remove
                // Programs. For example, this row reads and writes ARPURLINFOABOUT.
                GetValueSafe(ref mProductUrl, "ARPURLINFOABOUT");
                return mProductUrl;
            }

            set
            {
                SetValueSafe(ref mProductUrl, "ARPURLINFOABOUT", value);
                NotifyPropertyChanged("ProductUrl");
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Update Url")]
        [Description("The URL for application update information.")]
        public string UpdateUrl
        {
            get
            {
                // Stored in ARPURLUPDATEINFO.
                GetValueSafe(ref mUpdateUrl, "ARPURLUPDATEINFO");
                return mUpdateUrl;
            }

            set
            {
                SetValueSafe(ref mUpdateUrl, "ARPURLUPDATEINFO", value);
                NotifyPropertyChanged("UpdateUrl");
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Technical Support URL")]
        [Description("The URL where the user can get technical support.")]
        public string SupportUrl
        {
            get
            {
                // Stored in ARPHELPLINK.
                GetValueSafe(ref mSupportUrl, "ARPHELPLINK");
                return mSupportUrl;
            }

            set
            {
                SetValueSafe(ref mSupportUrl, "ARPHELPLINK", value);
                NotifyPropertyChanged("SupportUrl");
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Technical Support Telephone")]
        [Description("The phone number where the user can get technical support.")]
        public string SupportPhone
        {
            get
            {
                // Stored in ARPHELPTELEPHONE, as free text with no format check here.
                GetValueSafe(ref mSupportPhone, "ARPHELPTELEPHONE");
                return mSupportPhone;
            }

            set
            {
                SetValueSafe(ref mSupportPhone, "ARPHELPTELEPHONE", value);
                NotifyPropertyChanged("SupportPhone");
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Contact")]
        [Description("The e-mail address for technical support.")]
        public string Contact
        {
            get
            {
                // Stored in ARPCONTACT.
                GetValueSafe(ref mContact, "ARPCONTACT");
                return mContact;
            }

            set
            {
                SetValueSafe(ref mContact, "ARPCONTACT", value);
                NotifyPropertyChanged("Contact");
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Comments")]
        [Description("A more detailed description of the application."
            + " This information is displayed in the Add or Remove Programs applet in the Control Panel.")]
        public string Comments
        {
            get
            {
                // Stored in ARPCOMMENTS.
                GetValueSafe(ref mComments, "ARPCOMMENTS");
                return mComments;
            }

            set
            {
                SetValueSafe(ref mComments, "ARPCOMMENTS", value);
                NotifyPropertyChanged("Comments");
            }
        }
        #endregion //ProductSupInfo

        #region CPanel
        [Browsable(true)]
        [Category("Add or Remove Programs (Control Panel)")]
        [DisplayName("Icon")]
        [Description("This is the icon which will be showed for the product in the \"Add or Remove Programs\" applet in Control Panel.")]
        public SIcon CPanelIconPath
        {
            get
            {
                if (Project != null)
                {
                    // Unlike the other rows, the icon path comes from ProjectObject.IconPath
                    // rather than GetProperty, and each read wraps the path in a new SIcon.
                    mCPanelIconPath = Project.ProjectObject.IconPath;
                }

                return new SIcon(mCPanelIconPath);
            }

            set
            {
                // Only the path is kept, so the setter expects a non-null SIcon; the path is
                // cached locally and also written to the project object when a project exists.
                mCPanelIconPath = value.Path;

                if (Project != null)
                {
                    Project.ProjectObject.IconPath = value.Path;
                }

                NotifyPropertyChanged("CPanelIconPath");
            }
        }
        #endregion //CPanel

        #region ProductIds
        [Browsable(true)]
        [Category("Product IDs")]
        [DisplayName("Product code")]
        [ReadOnly(true)]
        [Description("The product code is a GUID that is the principal identification of an application.")]
        public string ProductCode
        {
            get
            {
                // The grid marks this row read-only, so the setter is reached only from code; it
                // still writes through to the project like the other rows.
                GetValueSafe(ref mProductCode, "ProductCode");
                return mProductCode;
            }

            set
            {
                SetValueSafe(ref mProductCode, "ProductCode", value);
                NotifyPropertyChanged("ProductCode");
            }
        }

        [Browsable(true)]
        [Category("Product IDs")]
        [DisplayName("Upgrade code")]
        [ReadOnly(true)]
        [Description("The UpgradeCode is a GUID that is primarily used for supporting major upgrades. Different versions of the same product will have the same UpgradeCode. Each stand-alone product should have its own UpgradeCode.")]
        public string UpgradeCode
        {
            get
            {
                // Like ProductCode, this row is read-only in the grid but can be set from code.
                GetValueSafe(ref mUpgradeCode, "UpgradeCode");
                return mUpgradeCode;
            }

            set
            {
                SetValueSafe(ref mUpgradeCode, "UpgradeCode", value);
                NotifyPropertyChanged("UpgradeCode");
            }
        }
        #endregion //ProductIds
        #endregion //PublicInterface
    }
}
