namespace NovaPDFComponent
{
    /// <summary>
    /// Form sizes come in thousandths of a millimeter; previews are drawn in device-independent pixels (96 per inch).
    /// </summary>
    internal static class PreviewSize
    {
        internal static double ToDIP(double micrometers)
        {
            return micrometers / 1000 / 25.4 * 96;
        }
    }
}
