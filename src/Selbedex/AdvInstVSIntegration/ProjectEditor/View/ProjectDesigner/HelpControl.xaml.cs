/*
 * Help popup with online, home page and local help entries. Every entry first closes the
 * SecondaryOptions popup. Web pages open through the shell's default handler, and a launch failure
 * shows an error box. Local topics come from a compiled help file located under the latest
 * installed version's root. A missing file and a file that fails to open produce different
 * messages. The button that opens the popup is disabled while the popup is open and enabled again
 * when it closes.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using HelpNavigator = System.Windows.Forms.HelpNavigator;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Interaction logic for HelpControl.xaml
    /// </summary>
    public partial class HelpControl : UserControl
    {
        /// <summary>
        /// Opened with Process.Start, so whatever application handles the URL will show it.
        /// </summary>
        const string AdvancedInstallerProductPage = @"http://www.setup-vendor.example";
        const string AdvancedInstallerOnlineHelpPage = @"http://www.setup-vendor.example/user-guide/ai-ext-vs.html";

        /// <summary>
        /// Help file name resolved against the root returned by
        /// AIPathFromRegistry.GetLatestVerRootPath.
        /// </summary>
        const string AdvInstHelpFile = "advinst.chm";
        /// <summary>
        /// Topic paths inside the help file, passed with HelpNavigator.Topic.
        /// </summary>
        const string AdvInstHelpVsExtTopic = @"/user-guide/ai-ext-vs.html";
        const string AdvInstHelpVsExtTutorialTopic = @"/user-guide/tutorial-ai-ext-vs.html";

        public HelpControl()
        {
            InitializeComponent();
        }

        private void OnlineHelpButton_Click(object sender, RoutedEventArgs e)
        {
          this.SecondaryOptions.IsOpen = false;
            try
            {
                Process.Start(new ProcessStartInfo(AdvancedInstallerOnlineHelpPage));
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("Cannot load Advanced Installer Online Help", "Help load error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        private void ProductPageButton_Click(object sender, RoutedEventArgs e)
        {
            this.SecondaryOptions.IsOpen = false;

            try
            {
                Process.Start(new ProcessStartInfo(AdvancedInstallerProductPage));
            }
            catch (System.Exception)
            {
                MessageBox.Show("Cannot load Advanced Installer Home Page", "Web page load error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        private void LocalHelpButton_Click(object sender, RoutedEventArgs e)
        {
            SecondaryOptions.IsOpen = false;
            ShowHelpTopic(AdvInstHelpVsExtTopic);
        }

        /// <summary>
        /// Only closes the popup; no license information is shown here.
        /// </summary>
        private void LicenseInfoButton_Click(object sender, RoutedEventArgs e)
        {
            SecondaryOptions.IsOpen = false;
        }

        /// <summary>
        /// The file is checked before the viewer is called, so a missing file gets its own message
        /// instead of a load error.
        /// </summary>
        private static void ShowHelpTopic(string aTopicUrl)
        {
            string localHelpFile = Path.Combine(AIPathFromRegistry.GetLatestVerRootPath(), AdvInstHelpFile);

            if (File.Exists(localHelpFile))
            {
                try
                {
                    System.Windows.Forms.Help.ShowHelp(null, localHelpFile, HelpNavigator.Topic, aTopicUrl);
                }
                catch (System.Exception)
                {
                    System.Windows.MessageBox.Show("Cannot load Advanced Installer Local Help file", "Help load error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                MessageBox.Show("Advanced Installer Local Help file cannot be found", "Missing file", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        private void GetStartedHelpButton_Click(object sender, RoutedEventArgs e)
        {
            SecondaryOptions.IsOpen = false;
            ShowHelpTopic(AdvInstHelpVsExtTutorialTopic);
        }

        /// <summary>
        /// Keeps the opener button disabled while the popup is open.
        /// </summary>
        private void SecondaryOptions_Opened(object sender, System.EventArgs e)
        {
            this.ActivateSecondaryOptions.IsEnabled = false;
        }

        private void SecondaryOptions_Closed(object sender, System.EventArgs e)
        {
            this.ActivateSecondaryOptions.IsEnabled = true;
        }
    }
}
