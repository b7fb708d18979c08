/*
 * Turns a SearchField value into display text by looking up a localized resource string, and falls
 * back to the enum's own name when no resource text comes back.
 */
using System;
using Microsoft.UI.Xaml.Data;
using ZendeRio.Core.Models;
using Microsoft.Windows.ApplicationModel.Resources;

namespace ZendeRio.Converters;

public class SearchFieldToDisplayConverter : IValueConverter
{
    private static readonly ResourceLoader _loader = new ResourceLoader();

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is SearchField field)
        {
            // The resource key is "SearchField_" followed by the enum member's name.
            string text = _loader.GetString($"SearchField_{field}");
            if (!string.IsNullOrEmpty(text)) return text;
            return field.ToString();
        }
        // Anything else becomes its own string, or empty for null.
        return value?.ToString() ?? string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
        => throw new NotSupportedException();
}
