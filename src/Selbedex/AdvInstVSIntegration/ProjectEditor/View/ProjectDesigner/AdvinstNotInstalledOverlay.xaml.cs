/*
 * Offers to download and install the product behind a button. The Windows Installer work runs on a
 * background task, and the button is re-enabled only when that install fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Selbedex.AdvInstVSIntegration.ExtUtils.IconExtractor;
using Selbedex.AdvInstVSIntegration.Properties;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Interaction logic for AdvinstNotInstalledOverlay.xaml
    /// </summary>
    public partial class AdvinstNotInstalledOverlay : UserControl
    {
        /// <summary>
        /// Windows Installer returns zero on success.
        /// </summary>
        const int kInstallSuccess = 0;
        const string kAdvinstMsiUrl = "https://www.setup-vendor.example/downloads/advinst.msi";

        public AdvinstNotInstalledOverlay()
        {
            InitializeComponent();
        } 

        /// <summary>
        /// The button stays disabled during the install. On success it keeps its "Installing..."
        /// text and stays disabled.
        /// </summary>
        async void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            btnDownload.Content = "Installing...";
            btnDownload.IsEnabled = false;

            bool installSucceeded = await InstallAdvinst();

            if (!installSucceeded)
            {
                btnDownload.Content = AppResources.DownloadAndInstallBtn;
                btnDownload.IsEnabled = true;
            }
        } 

        /// <summary>
        /// Runs on the thread pool so the UI thread is not blocked. Any exception becomes a false
        /// result.
        /// </summary>
        Task<bool> InstallAdvinst()
        {
            return Task.Run(() =>
            {
                try
                {
                    NativeMethods.MsiSetInternalUI(5, IntPtr.Zero);
                    // The package is given by URL. The empty command line sets no extra
                    // properties.
                    int installProductResult = NativeMethods.MsiInstallProduct(kAdvinstMsiUrl, string.Empty);
                    return installProductResult == kInstallSuccess;
                } catch {
                    return false;
                }
            });
        }
    }
}
