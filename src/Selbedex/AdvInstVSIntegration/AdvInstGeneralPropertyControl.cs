/*
 * A docked WinForms control that holds the build output path. The designer binds the text box Text
 * to OutputPath and updates it on each change, so both typing and the Browse dialog go through the
 * setter. The setter raises PropertyChanged, and the page listens to it to mark itself dirty.
 */
using System;
using System.Windows.Forms;

namespace Selbedex.AdvInstVSIntegration
{
    public sealed partial class AdvInstGeneralPropertyControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private string      mOutputPath;

        public string OutputPath
        {
            get { return mOutputPath; }
            set
            {
                // The comparison is ordinal and case-sensitive, so a change in case alone still
                // raises the event.
                if( value != mOutputPath )
                {
                    mOutputPath = value;
                    NotifyPropertyChanged( "OutputPath" );
                }
            }
        }

        public AdvInstGeneralPropertyControl()
        {
            InitializeComponent();
            this.Dock = DockStyle.Fill;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        private void OnBrowseOutputPath(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog
            {
                Description             = "Select Output Path",
                ShowNewFolderButton     = true
            };

            if (DialogResult.OK == folderBrowserDialog.ShowDialog())
            {
                // A cancelled dialog leaves the path unchanged and raises no event.
                OutputPath = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
