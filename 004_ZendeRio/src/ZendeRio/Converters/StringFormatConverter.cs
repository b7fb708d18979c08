/*
 * Formats a bound value using the binding parameter as a composite format string, and supports
 * one-way conversion only.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace ZendeRio.Converters;

public class StringFormatConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (parameter is string format && value != null)
        {
            // For example, the parameter "{0} items" with the value 3 gives "3 items".
            return string.Format(format, value);
        }
        return value?.ToString() ?? string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
