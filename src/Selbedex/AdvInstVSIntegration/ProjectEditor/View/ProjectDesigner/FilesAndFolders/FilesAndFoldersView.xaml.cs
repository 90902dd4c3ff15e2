/*
 * Keeps the view model's selected folder in step with the folder tree: each tree selection change
 * is written to the DataContext view model, and the root node shows the system computer icon.
 */
using System.Windows.Controls;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstVSIntegration.ProjectEditor.Utilities;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.FilesAndFolders
{
    /// <summary>
    /// Interaction logic for FilesAndFoldersView.xaml
    /// </summary>
    public partial class FilesAndFoldersView : UserControl
    {
        /// <summary>
        /// Evaluated on each access, so it follows DataContext changes made after construction.
        /// </summary>
        public FilesAndFoldersViewModel ViewModel => DataContext as FilesAndFoldersViewModel;

        public FilesAndFoldersView()
        {
            InitializeComponent();

            FilesExplorer.SelectedItemChanged += (s, e) =>
            {
                // Selecting an item that is not a FolderViewModel sets SelectedFolder to null.
                ViewModel.SelectedFolder = FilesExplorer.SelectedItem as FolderViewModel;
            };

            RootNode.FolderImageSource = UiUtil.ToBitmapSource(SystemImageList.GetMyComputerIcon());
        }
    }
}
