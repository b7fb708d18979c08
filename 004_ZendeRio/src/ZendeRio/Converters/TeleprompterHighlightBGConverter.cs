/*
 * Turns a highlight flag into a background brush for the teleprompter: true gives opaque yellow
 * (255, 255, 0), anything else gives transparent.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace ZendeRio.Converters
{
    public class TeleprompterHighlightBGConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null or non-bool value counts as not highlighted.
            bool isHighlighted = value is bool && (bool)value;
            if (isHighlighted)
            {
                return new SolidColorBrush(ColorHelper.FromArgb(255, 255, 255, 0));
            }
            else
            {
                return new SolidColorBrush(Colors.Transparent);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only one-way bindings can use this converter, since converting back throws.
            throw new NotImplementedException();
        }
    }
}
