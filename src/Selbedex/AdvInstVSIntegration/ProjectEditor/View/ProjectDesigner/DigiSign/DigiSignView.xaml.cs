/*
 * Loads the controls declared in the matching XAML and adds no behavior of its own.
 */
using System.Windows.Controls;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.DigiSign
{
    /// <summary>
    /// Interaction logic for DigiSignView.xaml
    /// </summary>
    public partial class DigiSignView : UserControl
    {
        public DigiSignView()
        {
            InitializeComponent();
        }
    }
}
