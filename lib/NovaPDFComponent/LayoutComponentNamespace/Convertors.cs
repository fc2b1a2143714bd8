using System;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Converts lengths between millimeters, centimeters, inches and device independent pixels (96 per inch),
    /// and anchor values (a length in a unit, or a percentage of the form) to fractions of the form
    /// </summary>
    public static class Convertors
    {
        private const double DIPPerInch = 96;
        private const double MillimetersPerInch = 25.4;

        public static double MillimetersToDIP(double millimeters)
        {
            return millimeters * DIPPerInch / MillimetersPerInch;
        }

        public static double DIPToMillimeters(double dip)
        {
            return dip * MillimetersPerInch / DIPPerInch;
        }

        public static double MillimeterToInch(double millimeters)
        {
            return millimeters / MillimetersPerInch;
        }

        public static double ConvertValueInUnit(MeasurementUnit fromUnit, MeasurementUnit toUnit, double value)
        {
            return value * GetMillimeters(fromUnit) / GetMillimeters(toUnit);
        }

        /// <summary>
        /// Gets the fraction of the form that an anchor value stands for
        /// </summary>
        /// <param name="isPercent">If the value is a percentage of the form</param>
        /// <param name="value">The anchor value</param>
        /// <param name="formSize">The form width or height, in thousandths of a millimeter</param>
        /// <param name="unit">The unit of the value</param>
        public static double GetAnchorValue(bool isPercent, double value, double formSize, MeasurementUnit unit)
        {
            if (isPercent)
            {
                return value / 100;
            }

            return 1000 * ConvertValueInUnit(unit, MeasurementUnit.Millimeter, value) / formSize;
        }

        /// <summary>
        /// Gets the anchor value of a distance on the page
        /// </summary>
        /// <param name="value">The distance, in device independent pixels</param>
        /// <param name="isPercent">If the anchor is a percentage of the form</param>
        /// <param name="unit">The unit of the anchor</param>
        /// <param name="formSize">The form width or height, in thousandths of a millimeter</param>
        public static double GetConvertedAnchorValue(double value, bool isPercent, MeasurementUnit unit, double formSize)
        {
            double millimeters = DIPToMillimeters(value);
            if (isPercent)
            {
                return 100 * 1000 * millimeters / formSize;
            }

            return ConvertValueInUnit(MeasurementUnit.Millimeter, unit, millimeters);
        }

        /// <summary>
        /// Gets how far a side of the bounding rectangle of a rotated object moves when its width changes by dx
        /// and its height by dy: each factor (-1, 0 or 1) takes in one of cos*dx, sin*dx, cos*dy, sin*dy
        /// </summary>
        /// <param name="angle">The rotation, in radians</param>
        public static double GetAnchorUpdate(int cosWidth, int sinWidth, int cosHeight, int sinHeight, double dx, double dy, double angle)
        {
            return (cosWidth * Math.Cos(angle) * dx) + (sinWidth * Math.Sin(angle) * dx) + (cosHeight * Math.Cos(angle) * dy) + (sinHeight * Math.Sin(angle) * dy);
        }

        private static double GetMillimeters(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.Centimeter:
                    return 10;
                case MeasurementUnit.Inch:
                    return MillimetersPerInch;
                default:
                    return 1;
            }
        }
    }
}
