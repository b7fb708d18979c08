/*
 * Shows an element only on its wizard step. The bound value must be an int equal to the
 * ConverterParameter parsed as an int.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace ZendeRio.Converters
{
    public class WizardStepVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Value 2 with parameter "2" gives Visible and with "3" gives Collapsed. A non-int
            // value, non-string parameter or unparseable string falls through to Collapsed.
            if (value is int currentStep && parameter is string stepString && int.TryParse(stepString, out int expectedStep))
            {
                return currentStep == expectedStep ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only one-way bindings can use this converter, since converting back throws.
            throw new NotImplementedException();
        }
    }
}
