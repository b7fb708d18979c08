/*
 * Turns a highlight flag into a foreground override: true gives a black brush, anything else gives
 * DependencyProperty.UnsetValue.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace ZendeRio.Converters
{
    public class TeleprompterHighlightFGConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Using UnsetValue disables the override
            bool isHighlighted = value is bool && (bool)value;
            if (isHighlighted)
            {
                return new SolidColorBrush(Colors.Black);
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only one-way bindings can use this converter, since converting back throws.
            throw new NotImplementedException();
        }
    }
}
