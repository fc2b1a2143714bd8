using LayoutEditor;
using Xunit;

namespace Tests
{
    public class LayoutUtilsTests
    {
        [Fact]
        public void BoundingRectangleOfARotatedObjectHoldsItsCorners()
        {
            Assert.Equal(200, Utils.GetBoundingRectangleWidth(200, 100, 0), 6);
            Assert.Equal(100, Utils.GetBoundingRectangleHeight(200, 100, 0), 6);

            // a quarter turn swaps the sides, half a turn keeps them
            Assert.Equal(100, Utils.GetBoundingRectangleWidth(200, 100, 90), 6);
            Assert.Equal(200, Utils.GetBoundingRectangleHeight(200, 100, 90), 6);
            Assert.Equal(200, Utils.GetBoundingRectangleWidth(200, 100, 180), 6);

            // at 45 degrees both sides are (w + h) / sqrt(2), also turned the other way
            Assert.Equal(300 / System.Math.Sqrt(2), Utils.GetBoundingRectangleWidth(200, 100, 45), 6);
            Assert.Equal(300 / System.Math.Sqrt(2), Utils.GetBoundingRectangleHeight(200, 100, 315), 6);
        }
    }
}
