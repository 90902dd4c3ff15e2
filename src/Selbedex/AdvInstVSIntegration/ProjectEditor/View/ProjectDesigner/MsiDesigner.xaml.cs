/*
 * Code-behind for the MSI designer view. Only InitializeComponent runs here, so its layout,
 * bindings and child views come entirely from the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.Uwp;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Interaction logic for MsiDesigner.xaml
    /// </summary>
    public partial class MsiDesigner : UserControl
    {
        public MsiDesigner()
        {
            InitializeComponent();
        }
    }
}
