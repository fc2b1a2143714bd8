using System;
using System.Globalization;
using System.Windows.Data;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Shows a size (a fraction of the form) in the measurement unit or as a percentage, and back.
    /// Values: the size, the form size (thousandths of a millimeter), the unit and if it is a percentage.
    /// </summary>
    public class SizeValueConverter : IMultiValueConverter
    {
        private double _formSize;
        private MeasurementUnit _unit;
        private bool _isPercent;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is double) || !(values[1] is double) || !(values[2] is ComboData) || !(values[3] is bool))
            {
                return string.Empty;
            }

            this._formSize = (double)values[1];
            this._unit = (MeasurementUnit)(values[2] as ComboData).Index;
            this._isPercent = (bool)values[3];
            double size = (double)values[0];
            double shown = this._isPercent ? 100 * size : Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, this._unit, size * this._formSize / 1000);
            return Math.Round(shown, 2).ToString(culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            double shown;
            if (!double.TryParse(value as string, NumberStyles.Float, culture, out shown) || shown < 0 || this._formSize <= 0)
            {
                return new object[] { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };
            }

            return new object[] { Convertors.GetAnchorValue(this._isPercent, shown, this._formSize, this._unit), Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };
        }
    }
}
