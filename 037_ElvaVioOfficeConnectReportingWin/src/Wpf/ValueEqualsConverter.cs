namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Checks a radio button when the bound (nullable) boolean equals the converter parameter
    /// ("True", "False", or empty for null); checking it writes that value back.
    /// </summary>
    public class ValueEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, Parse(parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking a radio button leaves the value to the button that is checked instead.
            return value is bool isChecked && isChecked ? Parse(parameter) : Binding.DoNothing;
        }

        private static bool? Parse(object parameter)
        {
            return bool.TryParse(parameter as string, out var result) ? result : (bool?)null;
        }
    }
}
