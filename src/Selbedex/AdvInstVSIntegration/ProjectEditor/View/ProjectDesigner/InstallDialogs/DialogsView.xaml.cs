/*
 * Shows install dialog sequences as a two-level tree. Assigning DialogItems triggers a full
 * rebuild through the property-changed callback. Each sequence becomes a bold, expanded root, and
 * each dialog name becomes a child item. The rebuild runs only when the property value changes, so
 * adding to the same list object leaves the tree as it was.
 */
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.InstallDialogs
{
    /// <summary>
    /// Interaction logic for DialogsView.xaml
    /// </summary>
    public partial class DialogsView : UserControl
    {
        public List<DialogSequenceVM> DialogItems
        {
            get { return GetValue(DialogItemsProperty) as List<DialogSequenceVM>; }
            set { SetValue(DialogItemsProperty, value); }
        }

        /// <summary>
        /// Metadata registers DialogItemsChanged so that every new value rebuilds the tree.
        /// </summary>
        public static readonly DependencyProperty DialogItemsProperty =
          DependencyProperty.Register(nameof(DialogItems),
            typeof(List<DialogSequenceVM>),
            typeof(DialogsView),
            new FrameworkPropertyMetadata(null, DialogItemsChanged));

        public DialogsView()
        {
            InitializeComponent();
        }

        static void DialogItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DialogsView dialogView = d as DialogsView;

            if (dialogView != null)
            {
                dialogView.ReloadDialogsTree();
            }
        }

        /// <summary>
        /// The tree is cleared first, so a null list leaves it empty rather than stale.
        /// </summary>
        void ReloadDialogsTree()
        {
            DialogsTree.Items.Clear();

            if (this.DialogItems == null)
                return;

            foreach (DialogSequenceVM s in this.DialogItems)
            {
                TreeViewItem root = new TreeViewItem
                {
                    Header = s.Name,
                    FontWeight = FontWeights.Bold,
                    IsExpanded = true
                };

                LoadDialogsSequence(root, s.Dialogs);
                DialogsTree.Items.Add(root);
            }
        }

        /// <summary>
        /// Children set FontWeight to Normal explicitly. Without this they would inherit the bold
        /// weight of their sequence root.
        /// </summary>
        void LoadDialogsSequence(TreeViewItem sequenceRoot, String[] dialogNames)
        {
            foreach (String dialogName in dialogNames)
            {
                // A transparent background keeps child rows from showing a highlight color of
                // their own.
                TreeViewItem child = new TreeViewItem
                {
                    Background = Brushes.Transparent
                };

                child.Header = new DialogsViewItem
                {
                    Text = dialogName,
                    FontWeight = FontWeights.Normal
                };

                sequenceRoot.Items.Add(child);
            }
        }
    }
}
