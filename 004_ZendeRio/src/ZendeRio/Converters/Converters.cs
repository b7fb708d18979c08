/*
 * Value converters for XAML bindings that turn booleans, strings and hex colour text into
 * visibility, scroll, layout, brush and thickness values. Each converter holds no state, apart
 * from the two brush properties on EqualityToBrushConverter, which are set in markup. Several
 * converters read ConverterParameter as a switch: the text "Inverted" flips the boolean, either
 * through BoolParameter.Read or through an inline check. The equality converters instead compare
 * the parameter with the bound value, and BoolToThicknessConverter parses it as a number. Only
 * BooleanToVisibilityConverter, BooleanToVisibilityInverseConverter and EqualityToBooleanConverter
 * implement ConvertBack; the rest throw NotSupportedException and so suit one-way bindings only.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using System;
using Windows.UI;
using ZendeRio.Core.Enums;

namespace ZendeRio.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null and any non-boolean value give Collapsed, so an unset or mistyped binding hides the
        /// element.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Handle boolean values
            if (value is bool boolValue)
            {
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }
            
            // Default to collapsed if the value is not a boolean
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Reverses Convert: only Visible maps back to true, while Collapsed and any non-Visibility
        /// value give false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (value is Visibility visibility)
            {
                return visibility == Visibility.Visible;
            }
            
            return false;
        }
    }
    
    public class BoolToScrollBarVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null and non-boolean values count as false before any inversion.
            bool boolValue = value is bool b && b;
            string? invertValue = parameter?.ToString();

            // The parameter match is exact and case-sensitive. For example, true with "Inverted"
            // flips to false and yields Visible, and false with "Inverted" flips to true and
            // yields Hidden.
            if (invertValue == "Inverted")
            {
                boolValue = !boolValue;
                return boolValue ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Visible;
            }

            // Without the parameter, true gives Auto and false or a non-boolean gives Visible, so
            // Hidden is reachable only through the inverted path.
            return boolValue ? ScrollBarVisibility.Auto : ScrollBarVisibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
    
    public class EqualityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A missing value or parameter is never treated as equal, even when both are null.
            if (value == null || parameter == null)
            {
                return false;
            }
            
            // Convert both to string for comparison
            string valueString = value.ToString()!;
            string parameterString = parameter.ToString()!;
            
            // The comparison is on text, ordinal and case-insensitive, so a boxed int 5 matches
            // the parameter "5" and "Abc" matches "abc".
            return valueString.Equals(parameterString, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only a true value produces a result: the ProfileType named by the parameter, parsed
        /// without regard to case. False, a non-boolean, a null parameter or a name that does not
        /// parse all return null.
        /// </summary>
        public object? ConvertBack(object value, Type targetType, object? parameter, string? language)
        {
            // Convert boolean back to ProfileType
            if (value is bool boolValue && boolValue && parameter != null)
            {
                // Parse the enum from the parameter string
                if (Enum.TryParse(typeof(ProfileType), parameter.ToString(), true, out object? result))
                {
                    return result;
                }
            }
            return null;
        }
    }

    public class HexToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object? parameter, string language)
        {
            if (value is string hex && !string.IsNullOrEmpty(hex))
            {
                try
                {
                    // Every '#' is removed, not only a leading one.
                    hex = hex.Replace("#", "");
                    byte a = 255;
                    int offset = 0;
                    // Eight digits are read as AARRGGBB; any other length is read from the start
                    // as RRGGBB with full opacity. For "#80FF8800" alpha is 0x80 = 128 and the
                    // colour starts at offset 2; for "#FF8800" alpha stays 255 and r = 255, g =
                    // 136, b = 0.
                    if (hex.Length == 8) 
                    {
                        a = System.Convert.ToByte(hex.Substring(0, 2), 16);
                        offset = 2;
                    }
                    byte r = System.Convert.ToByte(hex.Substring(offset, 2), 16);
                    byte g = System.Convert.ToByte(hex.Substring(offset + 2, 2), 16);
                    byte b = System.Convert.ToByte(hex.Substring(offset + 4, 2), 16);
                    return new SolidColorBrush(Color.FromArgb(a, r, g, b));
                }
                catch
                {
                    // Fewer than six digits make Substring throw and non-hex digits make ToByte
                    // throw; both cases end here as a black brush.
                    return new SolidColorBrush(Microsoft.UI.Colors.Black);
                }
            }
            
            // Null, empty and non-string values also fall back to black.
            return new SolidColorBrush(Microsoft.UI.Colors.Black);
        }

        public object ConvertBack(object value, Type targetType, object? parameter, string? language)
        {
            throw new NotSupportedException();
        }
    }

    public class EqualityToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Both brushes stay null until set in markup, and Convert then returns null for that case.
        /// </summary>
        public Brush? TrueBrush { get; set; }
        public Brush? FalseBrush { get; set; }

        public object? Convert(object value, Type targetType, object parameter, string language)
        {
            // A null value or parameter counts as unequal and selects FalseBrush; otherwise the
            // texts are compared case-insensitively, as in EqualityToBooleanConverter.
            bool equal = value != null && parameter != null
                && value.ToString()!.Equals(parameter.ToString(), StringComparison.OrdinalIgnoreCase);
            return equal ? TrueBrush : FalseBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanToVisibilityInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // This is the mirror of BooleanToVisibilityConverter: only true hides the element, and
            // false, null or a non-boolean shows it.
            return value is bool b && b ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Any Visibility other than Visible maps to true; a value that is not a Visibility
            // gives false.
            return value is Visibility visibility && visibility != Visibility.Visible;
        }
    }

    // Conversores do layout do teleprompter (true = modo teleprompter: uma linha que corre na horizontal).
    // Com ConverterParameter="Inverted" o valor é invertido, como no BoolToScrollBarVisibilityConverter.
    internal static class BoolParameter
    {
        public static bool Read(object value, object parameter)
        {
            bool b = value is bool v && v;
            // The "Inverted" match is exact and case-sensitive. A non-boolean or null value reads
            // as false, so with "Inverted" it becomes true.
            return parameter?.ToString() == "Inverted" ? !b : b;
        }
    }

    public class BoolToTextWrappingConverter : IValueConverter
    {
        /// <summary>
        /// True gives NoWrap and false gives Wrap; with "Inverted", true gives Wrap.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => BoolParameter.Read(value, parameter) ? TextWrapping.NoWrap : TextWrapping.Wrap;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }

    public class BoolToVerticalAlignmentConverter : IValueConverter
    {
        /// <summary>
        /// True gives Center and false gives Top; with "Inverted", true gives Top.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => BoolParameter.Read(value, parameter) ? VerticalAlignment.Center : VerticalAlignment.Top;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }

    public class BoolToHorizontalAlignmentConverter : IValueConverter
    {
        /// <summary>
        /// True gives Left and false gives Stretch; with "Inverted", true gives Stretch.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => BoolParameter.Read(value, parameter) ? HorizontalAlignment.Left : HorizontalAlignment.Stretch;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }

    public class BoolToScrollModeConverter : IValueConverter
    {
        /// <summary>
        /// True gives Enabled and false gives Disabled; with "Inverted", true gives Disabled.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => BoolParameter.Read(value, parameter) ? ScrollMode.Enabled : ScrollMode.Disabled;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }

    public class BoolToThicknessConverter : IValueConverter
    {
        // ConverterParameter = espessura uniforme quando true; false = 0.
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // If parsing fails or the parameter is missing, TryParse leaves size at 0, so true
            // then also yields Thickness(0). The invariant culture makes "1.5" parse as one and a
            // half on every system locale.
            double.TryParse(parameter?.ToString(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double size);
            // For example, parameter "2" with true gives a uniform Thickness(2) on all four sides,
            // while false or a non-boolean gives 0. "Inverted" is not read here.
            return value is bool b && b ? new Thickness(size) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
