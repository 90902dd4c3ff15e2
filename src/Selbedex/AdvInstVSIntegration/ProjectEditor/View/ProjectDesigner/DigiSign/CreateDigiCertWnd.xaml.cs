using System;
using System.Windows;
using System.ComponentModel;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.DigiSign
{
    /// <summary>
	/// Class for dialog creation in Create Certificate from Local Disk
    /// </summary>
    public partial class CreateDigiCertWnd : ProjectEditor.View.Dialogs.DialogWindow, INotifyPropertyChanged
    {
        private const string kSubjectPrefix = "CN=TestCert_";
        private const string kSubjectDateFormat = "yyyy_M_d_h-m-s";
        private const string kDefaultFriendlyName = "TestCertName";

        private string mSubject;
        /// <summary>
        /// IsValid is also raised so the OK button re-evaluates on each keystroke.
        /// </summary>
        public string Subject { get { return mSubject; }  set { mSubject = value; NotifyPropertyChanged("Subject"); NotifyPropertyChanged("IsValid"); } }

        private string mFriendlyName;
        public string FriendlyName { get { return mFriendlyName; } set { mFriendlyName = value; NotifyPropertyChanged("FriendlyName"); NotifyPropertyChanged("IsValid"); } }

        /// <summary>
        /// The OK button binds its IsEnabled to this, so both fields must be non-empty before the
        /// dialog can be accepted.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(mSubject) && !string.IsNullOrEmpty(mFriendlyName);

        #region INotifyPropertyChanged

        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public CreateDigiCertWnd()
        {
            InitializeComponent();

            // Leverage INotifyFunctionality
            this.DataContext = this;


            // Example: 5 March 2024 at 2:07:09 PM gives "CN=TestCert_2024_3_5_2-7-9". The "h"
            // format is a 12-hour clock, so morning and afternoon times can produce the same
            // subject.
            // Set through the properties, so the bound fields and the OK button are notified.
            this.Subject = kSubjectPrefix + DateTime.Now.ToString(kSubjectDateFormat);
            this.FriendlyName = kDefaultFriendlyName;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
