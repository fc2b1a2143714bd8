using System;
using NovaPDFComponent.LayoutComponentNamespace;
using Xunit;

namespace Tests
{
    public class ConvertorsTests
    {
        // an A4 form as the editor holds it: thousandths of a millimeter
        private const double FormWidth = 210000;

        [Fact]
        public void LengthsConvertBetweenUnitsAndDeviceIndependentPixels()
        {
            Assert.Equal(793.7, Convertors.MillimetersToDIP(FormWidth / 1000), 1);
            Assert.Equal(210, Convertors.DIPToMillimeters(Convertors.MillimetersToDIP(210)), 9);
            Assert.Equal(96, Convertors.MillimetersToDIP(25.4), 9);
            Assert.Equal(8.27, Convertors.MillimeterToInch(FormWidth / 1000), 2);
            Assert.Equal(25400, 1000 * Convertors.ConvertValueInUnit(MeasurementUnit.Inch, MeasurementUnit.Millimeter, 1), 9);
            Assert.Equal(1, Convertors.ConvertValueInUnit(MeasurementUnit.Centimeter, MeasurementUnit.Inch, 2.54), 9);
        }

        [Fact]
        public void AnchorValuesAreFractionsOfTheFormInEveryUnitOrPercentage()
        {
            Assert.Equal(0.1, Convertors.GetAnchorValue(false, 21, FormWidth, MeasurementUnit.Millimeter), 9);
            Assert.Equal(0.1, Convertors.GetAnchorValue(false, 2.1, FormWidth, MeasurementUnit.Centimeter), 9);
            Assert.Equal(0.1, Convertors.GetAnchorValue(true, 10, FormWidth, MeasurementUnit.Inch), 9);

            double move = Convertors.MillimetersToDIP(21);
            Assert.Equal(21, Convertors.GetConvertedAnchorValue(move, false, MeasurementUnit.Millimeter, FormWidth), 9);
            Assert.Equal(2.1, Convertors.GetConvertedAnchorValue(move, false, MeasurementUnit.Centimeter, FormWidth), 9);
            Assert.Equal(10, Convertors.GetConvertedAnchorValue(move, true, MeasurementUnit.Inch, FormWidth), 9);
        }

        [Fact]
        public void DraggingByADistanceMovesTheAnchorByTheSameDistanceOnThePage()
        {
            double pageWidth = Convertors.MillimetersToDIP(FormWidth / 1000);
            foreach (MeasurementUnit unit in Enum.GetValues(typeof(MeasurementUnit)))
            {
                foreach (bool isPercent in new[] { false, true })
                {
                    double anchor = Convertors.GetConvertedAnchorValue(37.5, isPercent, unit, FormWidth);
                    Assert.Equal(37.5, Convertors.GetAnchorValue(isPercent, anchor, FormWidth, unit) * pageWidth, 9);
                }
            }
        }

        [Fact]
        public void AnchorUpdateTakesTheSidesOfTheRotatedObject()
        {
            Assert.Equal(10, Convertors.GetAnchorUpdate(1, 0, 0, -1, 10, -20, 0), 9);
            Assert.Equal(20, Convertors.GetAnchorUpdate(1, 0, 0, -1, 10, -20, Math.PI / 2), 9);
            Assert.Equal((Math.Sin(Math.PI / 6) * 10) + (Math.Cos(Math.PI / 6) * 20), Convertors.GetAnchorUpdate(0, 1, 1, 0, 10, 20, Math.PI / 6), 9);
        }
    }
}
