using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Converts a licence state (States) to the first line of its notification message (resource FirstStatus[State]).
    /// </summary>
    public class FirstStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object message = MainWindow._resources["FirstStatus" + value];
            return message == null ? string.Empty : message.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
