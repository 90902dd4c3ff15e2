using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.FilesAndFolders
{
    /// <summary>
    /// The root node of the target folders tree. FolderImageSource is its image, for a header
    /// template to show next to the header.
    /// </summary>
    public class FoldersTreeItem : TreeViewItem
    {
        public static readonly DependencyProperty FolderImageSourceProperty =
            DependencyProperty.Register("FolderImageSource", typeof(ImageSource), typeof(FoldersTreeItem));

        public ImageSource FolderImageSource
        {
            get { return (ImageSource)GetValue(FolderImageSourceProperty); }
            set { SetValue(FolderImageSourceProperty, value); }
        }
    }
}
