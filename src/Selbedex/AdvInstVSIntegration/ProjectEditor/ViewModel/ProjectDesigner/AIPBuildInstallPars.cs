/*
 * Shows one build's installation folders and package output settings as rows in a property grid.
 * The two folder values come from the project object for the current build, and the grid cannot
 * edit them. The output folder and package name are read and written through the data provider's
 * config properties, using an empty string as the config key. The constructor locks the Package
 * File Name row when the provider reports no package-name support. An InstallParamsUpdated event
 * from the project triggers a Refresh, and Dispose removes that handler.
 */
using Advinst.Interop;
using System;
using System.ComponentModel;
using System.Linq;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public class AIPBuildInstallPars : BaseBuildViewModel
    {
        /// <summary>
        /// This must match the DisplayName attribute on PackageName exactly, because the
        /// constructor finds the row by display text; if the two differ, the lookup finds nothing
        /// and the row stays editable.
        /// </summary>
        private const string kPackageNameDisplay = "Package File Name";
        /// <summary>
        /// Fallback shown when there is no project or no build; once a value is fetched, it
        /// replaces this default and is returned on later reads without a project.
        /// </summary>
        private string mAppDir = "APPDIR";
        private string mShortcutDir = "SHORTCUTDIR";

        public AIPBuildInstallPars(IAdvinstDataProvider aDataProvider, IAdvinstBuild aBuild)
            : base(aDataProvider, aBuild)
        {
            // A null or empty answer is taken to mean the package name cannot be set, so the row
            // is made read-only in the grid instead of being hidden.
            if (string.IsNullOrEmpty(mDataProvider.GetConfigProperty(null, "SupportsPackageName")))
            {
                // FirstOrDefault returns null when no row has this display name, and the null
                // check below then skips the change without error.
                var packageNamePropData = Properties.FirstOrDefault(p => p.DisplayName == kPackageNameDisplay);
                if (packageNamePropData != null)
                {
                    packageNamePropData.IsReadOnly = true;
                }
            }
        }

        protected override void RegisterProjectEvents()
        {
            base.RegisterProjectEvents();

            if (Project != null)
            {
                // The handler only refreshes, so any change to install parameters made elsewhere
                // shows up in every property of this grid.
                Project.InstallParamsUpdated += OnInstallParamsUpdated;
            }
        }

        private void OnInstallParamsUpdated(object aSender, ProjectEventArgs aArgs)
        {
            Refresh();
        }

        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);

            if (Project != null)
            {
                // Removes the handler added in RegisterProjectEvents, so a disposed view model is
                // not refreshed again.
                Project.InstallParamsUpdated -= OnInstallParamsUpdated;
            }
        }

        #region FilFold
        [Browsable(true)]
        [Category("Installation Folders")]
        [DisplayName("Application Folder")]
        [ReadOnly(true)]
        [Description("The default path for the installation folder.")]
        public string AppDir
        {
            get
            {
                if (Project != null && Object != null)
                {
                    // Each read asks the project again, so the grid always shows the current
                    // folder; the field only keeps the last answer for reads when no project is
                    // loaded.
                    mAppDir = Project.ProjectObject.GetAppDir(Object);
                }

                return mAppDir;
            }
        }

        [Browsable(true)]
        [Category("Installation Folders")]
        [DisplayName("Application Shortcut Folder")]
        [ReadOnly(true)]
        [Description("The default path of the folder which will contain the application's shortcuts.")]
        public string ShortcutDir
        {
            get
            {
                if (Project != null && Object != null)
                {
                    mShortcutDir = Project.ProjectObject.GetShortcutdir(Object);
                }

                return mShortcutDir;
            }
        }

        [Browsable(true)]
        [Category("Package Output")]
        [DisplayName("Package Output Folder")]
        [ReadOnly(false)]
        [Description("The folder where the package will be built.")]
        public string OutputDir
        {
            get
            {
                // OutputDir has no backing field, so every read and write goes straight to the
                // provider's "OutputPath" config property.
                return mDataProvider.GetConfigProperty(string.Empty, "OutputPath");
            }
            set
            {
                mDataProvider.SetConfigProperty(string.Empty, "OutputPath", value);
            }
        }

        [Browsable(true)]
        [Category("Package Output")]
        [DisplayName("Package File Name")]
        [ReadOnly(false)]
        [Description("The name of package file built.")]
        public string PackageName
        {
            get
            {
                return mDataProvider.GetConfigProperty(string.Empty, "PackageName");
            }
            set
            {
                mDataProvider.SetConfigProperty(string.Empty, "PackageName", value);
            }
        }
        #endregion
    }
}
