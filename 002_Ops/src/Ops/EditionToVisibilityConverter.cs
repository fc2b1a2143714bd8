/*
 * Turns a ProductEdition value and a string section parameter into a WPF Visibility for one-way
 * bindings. ConvertBack returns DependencyProperty.UnsetValue, so nothing is written back to the
 * source.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Ops
{
    public class EditionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                // Value must be a boxed ProductEdition and parameter a string. For example,
                // "Tools" with demo gives Visible and with special gives Collapsed; "Password"
                // with demo gives Collapsed; any other parameter gives Collapsed.
                if ((parameter as string).Equals("GettingStarted") && (ProductEdition)value != ProductEdition.special ||
                    (parameter as string).Equals("Tools") && (ProductEdition)value != ProductEdition.special ||
                    (parameter as string).Equals("Password") && (ProductEdition)value != ProductEdition.demo)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
