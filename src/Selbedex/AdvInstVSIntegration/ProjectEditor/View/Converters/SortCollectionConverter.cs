/*
 * Wraps a bound list in a view sorted ascending by the property named in the converter parameter.
 */
using System;
using System.Globalization;
using System.Collections;
using System.ComponentModel;
using System.Windows.Data;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.Converters
{
    public class SortCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an IList, or a missing parameter, yields null rather than an
            // unsorted view.
            if (!(value is IList collection) || parameter == null)
            {
                return null;
            }
            return new ListCollectionView(collection)
            {
                SortDescriptions = { new SortDescription(parameter.ToString(), ListSortDirection.Ascending) }
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
