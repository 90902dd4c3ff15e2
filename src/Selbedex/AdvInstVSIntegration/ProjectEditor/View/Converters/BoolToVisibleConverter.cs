/*
 * Maps a bool to Visible or Collapsed, with the parameter "0" inverting the mapping, and serves as
 * a XAML markup extension.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.Converters
{
    internal class BoolToVisibleConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Created lazily by ProvideValue and then shared by every XAML use.
        /// </summary>
        static BoolToVisibleConverter converter;

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return converter ?? (converter = new BoolToVisibleConverter());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // XOR with the inversion flag: value true with parameter "0" gives false, so
            // Collapsed; value true with no parameter gives Visible.
            bool showElem = (parameter != null && parameter.Equals("0")) ^ (bool)value;
            return showElem ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
