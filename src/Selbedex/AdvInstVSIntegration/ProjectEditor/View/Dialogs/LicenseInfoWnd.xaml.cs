/*
 * Shows license details in a dialog: after the XAML controls are built, it creates a core interop
 * object, reads its license info once and copies each value into a text field.
 */
using System;
using System.Windows;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.Dialogs
{
    public partial class LicenseInfoWnd : DialogWindow
    {
        public LicenseInfoWnd()
        {
            InitializeComponent();

            Advinst.Interop.IAdvinstCore core = new Advinst.Interop.AdvinstCoreClass();
            Advinst.Interop.ILicenseInfo licInfo = core.LicenseInfo;

            // The version shown is a fixed literal, not read from the license object.
            VerNum.Text = "23.3";
            LicOwner.Text = licInfo.Owner;
            LicType.Text = licInfo.Type;
            LicRegDate.Text = licInfo.RegisterDate;
            LicEndMaintenance.Text = licInfo.EndMaintenance;
        }
    }
}
