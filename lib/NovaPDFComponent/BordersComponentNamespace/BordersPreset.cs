using WAFramework;

namespace NovaPDFComponent.BordersComponentNamespace
{
    /// <summary>
    /// How a border line is drawn
    /// </summary>
    public enum BorderStyle
    {
        Continuous,
        Interrupted
    }

    /// <summary>
    /// A border drawn around a placed object
    /// </summary>
    public class BordersPreset : Preset
    {
        public BordersPreset()
        {
            BorderColor = "#FF000000";
        }

        /// <summary>
        /// Width of the line, thousandths of a millimeter
        /// </summary>
        public double BorderWidth { get; set; }

        /// <summary>
        /// Color of the line, as #AARRGGBB
        /// </summary>
        public string BorderColor { get; set; }

        public BorderStyle BorderStyle { get; set; }
    }
}
