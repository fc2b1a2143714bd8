using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Shows a size (a fraction of the form, stretched when the object stretches) in the measurement unit or as a
    /// percentage, and back. Values: the size, the form size (thousandths of a millimeter), the unit, if it is a
    /// percentage, if the object stretches, its stretching and its rotation stretching.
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
            if (values[4] is bool && (bool)values[4] && values[5] is double && values[6] is double)
            {
                size *= (double)values[5] * (double)values[6];
            }

            double shown = this._isPercent ? 100 * size : Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, this._unit, size * this._formSize / 1000);
            return Math.Round(shown, 2).ToString(culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object[] values = Enumerable.Repeat(Binding.DoNothing, targetTypes.Length).ToArray();
            double shown;
            if (double.TryParse(value as string, NumberStyles.Float, culture, out shown) && shown >= 0 && this._formSize > 0)
            {
                values[0] = Convertors.GetAnchorValue(this._isPercent, shown, this._formSize, this._unit);
            }

            return values;
        }
    }
}
