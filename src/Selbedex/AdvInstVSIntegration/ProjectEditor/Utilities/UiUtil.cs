using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.Utilities
{
    public static class UiUtil
    {
        /// <summary>
        /// A WPF image of a Windows Forms icon, for image sources in the views.
        /// </summary>
        public static BitmapSource ToBitmapSource(Icon aIcon)
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(aIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
