/*
 * Converts a bound value to WPF visibility, showing the element only when the value is null and
 * collapsing it for any non-null value.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
