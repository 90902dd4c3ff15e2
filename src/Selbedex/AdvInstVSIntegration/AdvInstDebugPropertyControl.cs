/*
 * WinForms control for the debug page: a checkbox that turns UWP debugging on, a list of detected
 * UWP applications and a list of architectures. The chosen application id is kept in DebugAppId,
 * where empty means debugging is off, and the architecture in DebugArchitecture. Changes to either
 * are raised as PropertyChanged, named by AdvInstDebugPropertyPageTag values. The page passed to
 * the constructor is used to reach the project's site for messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Selbedex.AdvInstVSIntegration.ExtUtils;
namespace Selbedex.AdvInstVSIntegration
{
    public partial class AdvInstDebugPropertyControl : UserControl, INotifyPropertyChanged
    {
        private AdvInstDebugPropertyPage mPropertyPage;

        public Advinst.Interop.IUwpApplication SelectedApp
        {
            get
            {
                return UwpAppsComboBox.SelectedItem as Advinst.Interop.IUwpApplication;
            }
        }

        /// <summary>
        /// A null list is ignored and keeps the current items; otherwise the items are replaced and
        /// the first one is selected, which raises SelectedIndexChanged.
        /// </summary>
        public List<Advinst.Interop.IUwpApplication> UwpApps
        {
            set
            {
                if (value == null)
                    return;

                UwpAppsComboBox.Items.Clear();
                UwpAppsComboBox.Items.AddRange(value.ToArray());
                if (value.Count > 0)
                    UwpAppsComboBox.SelectedItem = value[0];
            }
        }

        public string[] Architectures
        {
            set
            {
                if (value == null)
                    return;

                ArchitecturesComboBox.Items.Clear();
                ArchitecturesComboBox.Items.AddRange(value);
                if (value.Length > 0)
                    ArchitecturesComboBox.SelectedItem = value[0];
            }
        }

        private string mDebugAppId;
        public string DebugAppId
        {
            get
            {
                return mDebugAppId;
            }
            // CheckedChanged is detached while Checked is set, so a value assigned from code is
            // not overwritten by the handler with the selected app's id; null or empty unchecks
            // the box and disables both lists.
            set
            {
                if (value != mDebugAppId)
                {
                    mDebugAppId = value;
                    EnableDebugCheckBox.CheckedChanged -= EnableDebugCheckBox_CheckedChanged;
                    EnableDebugCheckBox.Checked = !String.IsNullOrEmpty(value);
                    UwpAppsComboBox.Enabled = !String.IsNullOrEmpty(value);
                    ArchitecturesComboBox.Enabled = !String.IsNullOrEmpty(value);
                    EnableDebugCheckBox.CheckedChanged += EnableDebugCheckBox_CheckedChanged;
                    NotifyPropertyChanged(AdvInstDebugPropertyPageTag.DebugAppId.ToString());
                }
            }
        }

        public string DebugArchitecture { get; set; }

        public AdvInstDebugPropertyControl(AdvInstDebugPropertyPage aPropertyPage)
        {
            mPropertyPage = aPropertyPage;
            InitializeComponent();
            Dock = DockStyle.Fill;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// When unchecked, DebugAppId becomes empty and its setter disables the lists;
        /// DebugArchitecture is assigned directly here and raises no notification.
        /// </summary>
        private void EnableDebugCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            DebugAppId = EnableDebugCheckBox.Checked && SelectedApp != null ? SelectedApp.Id : String.Empty;
            DebugArchitecture = EnableDebugCheckBox.Checked && ArchitecturesComboBox.SelectedItem != null ? ArchitecturesComboBox.SelectedItem.ToString() : String.Empty;
            UwpAppsComboBox.Enabled = EnableDebugCheckBox.Checked;
            ArchitecturesComboBox.Enabled = EnableDebugCheckBox.Checked;
        }

        /// <summary>
        /// Runs after the click has already toggled Checked; with no apps the box is reset, which
        /// raises CheckedChanged again and clears DebugAppId.
        /// </summary>
        private void EnableDebugCheckBox_Click(object sender, EventArgs e)
        {
            if (UwpAppsComboBox.Items.Count == 0)
            {
                EnableDebugCheckBox.Checked = false;
                UiNotificationHelper.ShowInfo(mPropertyPage.ProjectMgr.Site, "No UWP apps were detected.", null);
            }
        }

        private void UwpAppsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (EnableDebugCheckBox.Checked)
            {
                DebugAppId = SelectedApp == null ? String.Empty : SelectedApp.Id;
            }
        }

        /// <summary>
        /// Unlike the application list, this notifies whether or not debugging is enabled.
        /// </summary>
        private void ArchitecturesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            DebugArchitecture = ArchitecturesComboBox.SelectedItem.ToString();
            NotifyPropertyChanged(AdvInstDebugPropertyPageTag.DebugArchitecture.ToString());
        }
    }
}
