/*
 * Converts between a bound integer and its text: Convert shows "0" for null, and ConvertBack
 * parses strings, falling back to 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace OCCommon.Converters
{
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() ?? "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result = 0;

            if (value == null)
                return result;

            // Only strings are parsed, so a boxed int or text like "12a" yields 0.
            if (value is string && Int32.TryParse(value.ToString(), out int iResult))
                result = iResult;

            return result;
        }
    }
}
