/*
 * Displays a name in a text control; Text is write-only and passes each value straight to that
 * control without storing it.
 */
using System.Windows.Controls;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.InstallDialogs
{
    public partial class DialogsViewItem : UserControl
    {
        public DialogsViewItem()
        {
            InitializeComponent();
        }

        public string Text
        {
            set { DName.Text = value; }
        }
    }
}
