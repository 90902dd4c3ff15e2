/*
 * Code-behind for the launch conditions view; all content and behavior come from its XAML.
 */
using System.Windows.Controls;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Interaction logic for LaunchConditionsView.xaml
    /// </summary>
    public partial class LaunchConditionsView : UserControl
    {
        public LaunchConditionsView()
        {
            InitializeComponent();
        }
    }
}
