/*
 * Converts a bool into a WPF image of the system folder icon, open for true and closed for false,
 * for one-way bindings only, since converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Selbedex.AdvInstVSIntegration.ProjectEditor.Utilities;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.Converters
{
    public class BoolToFolderImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the bound value is not a bool.
            return UiUtil.ToBitmapSource((bool)value ? SystemImageList.GetOpenFolderIcon() : SystemImageList.GetClosedFolderIcon());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
