using System;
using System.Globalization;
using System.Windows.Data;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Binds the selected index of an atom's combo box to a ComboData or an enum of the layout component
    /// </summary>
    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ComboData)
            {
                return (value as ComboData).Index;
            }

            return value == null ? -1 : System.Convert.ToInt32(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = (int)value;
            if (index < 0)
            {
                return Binding.DoNothing;
            }

            if (targetType.IsEnum)
            {
                return Enum.ToObject(targetType, index);
            }

            return new ComboData { Index = index };
        }
    }
}
