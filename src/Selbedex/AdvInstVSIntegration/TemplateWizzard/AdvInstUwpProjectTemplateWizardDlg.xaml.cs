/*
 * Code-behind for the dialog where the user picks between a new project and importing an MSIX or
 * Appx package. The constructor loads an embedded icon and checks the new-project option. The
 * radio handlers enable the path box and browse button only while import is checked. Browse fills
 * the box, and OK validates it before setting ImportPath and a true DialogResult.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Selbedex.AdvInstVSIntegration.TemplateWizzard
{
    public partial class AdvInstUwpProjectTemplateWizardDlg : Window
    {
        public AdvInstUwpProjectTemplateWizardDlg()
        {
            InitializeComponent();

            // The resource name must match the embedded icon's manifest name exactly.
            var iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Selbedex.AdvInstVSIntegration.Resources.Icons.AI_UWP_Project_Template.ico");
            this.Icon = BitmapFrame.Create(iconStream);

            radioButton_new.IsChecked = true;
        }

        public string ImportPath { get; set; }

        void RadioButton_import_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.textBox_path.IsEnabled = this.radioButton_import.IsChecked.GetValueOrDefault();
            this.button_path.IsEnabled = this.radioButton_import.IsChecked.GetValueOrDefault();
        }

        void RadioButton_new_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Both handlers read the import button's state, so whichever one fires leaves the path
            // controls in the same state.
            this.textBox_path.IsEnabled = this.radioButton_import.IsChecked.GetValueOrDefault();
            this.button_path.IsEnabled = this.radioButton_import.IsChecked.GetValueOrDefault();
            }

        void Button_path_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;
            // There are two filter entries, and MSIX is listed first.
            openFileDialog.Filter = "MSIX Files (*.msix)|*.msix|Appx Files (*.appx)|*.appx";
            openFileDialog.Title = "Select a MSIX Package";

            // ShowDialog returns a nullable bool, and both false and null leave the text box
            // unchanged.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                this.textBox_path.Text = openFileDialog.FileName;
            }
        }

        void Button_ok_Click(object sender, RoutedEventArgs e)
        {
            // An empty path with import checked shows a message and returns, so the dialog stays
            // open.
            if(this.radioButton_import.IsChecked.GetValueOrDefault() && String.IsNullOrEmpty(this.textBox_path.Text))
            {
                MessageBox.Show("Please provide an MSIX to import.");
                return;
            }

            // A new-project choice yields an empty ImportPath, which skips the file-existence
            // check below.
            this.ImportPath = this.radioButton_import.IsChecked.GetValueOrDefault() ? this.textBox_path.Text : String.Empty;
            // For example, a typed path to a missing file shows the error and keeps the dialog
            // open, with ImportPath already holding that path.
            if(this.ImportPath != String.Empty && !File.Exists(this.ImportPath))
            {
                MessageBox.Show("Invalid file path.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            this.DialogResult = true;

            this.Close();
        }
    }
}
