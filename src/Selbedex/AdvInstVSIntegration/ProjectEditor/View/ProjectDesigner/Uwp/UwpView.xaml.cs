/*
 * Code-behind for the UWP project view; only InitializeComponent runs, so its content and bindings
 * come entirely from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.Uwp;
using MessageBox = System.Windows.MessageBox;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.Uwp
{
    /// <summary>
    /// Interaction logic for UwpView.xaml
    /// </summary>
    public partial class UwpView : UserControl
    {
        public UwpView()
        {
            InitializeComponent();
        }
    }
}
