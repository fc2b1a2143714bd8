using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Converts a licence state (States) to the second line (what to do) of its notification message (resource SecondStatus[State]).
    /// </summary>
    public class SecondStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object message = MainWindow._resources["SecondStatus" + value];
            return message == null ? string.Empty : message.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
