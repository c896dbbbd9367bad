/*
 * Hides a bound element when the value is null or a string that is empty or whitespace; the
 * reverse conversion is unsupported and throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using OCCommon.Extensions;

namespace OCCommon.Converters
{
    public class NullOrEmptyVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //have to test for null before valid as its an extension
            if (value == null || (value is string && value.ToString().IsValid() == false))
                return Visibility.Collapsed;

            // Any non-null value that is not a string, including 0 or false, is shown.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
