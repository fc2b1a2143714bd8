namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// The units in which the anchors and sizes of a layout are shown, in the order of the units list
    /// </summary>
    public enum MeasurementUnit
    {
        Millimeter,
        Centimeter,
        Inch
    }
}
