/*
 * Items control for target platforms. BoolValues is public and static, so XAML can reach the pair
 * true and false through x:Static.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.Uwp
{
    /// <summary>
    /// Interaction logic for TargetPlatformsView.xaml
    /// </summary>
    public partial class TargetPlatformsView : ItemsControl
    {
        static public bool[] BoolValues = { true, false };

        public TargetPlatformsView()
        {
            InitializeComponent();
        }
    }
}
