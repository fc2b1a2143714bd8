using NovaPDFComponent.FontComponentNamespace;
using WAFramework;

namespace NovaPDFComponent.TextWatermarksComponentNamespace
{
    /// <summary>
    /// A text watermark: the text, its font and colors
    /// </summary>
    public class TextWatermarksPreset : Preset
    {
        public TextWatermarksPreset()
        {
            Text = string.Empty;
            FontName = "Arial";
            FontSize = 36;
            TextColor = "#FF000000";
            OutlineColor = "#FF000000";
        }

        public string Text { get; set; }

        public string FontName { get; set; }

        public double FontSize { get; set; }

        public FontStyle FontStyle { get; set; }

        /// <summary>
        /// Color of the text, as #AARRGGBB
        /// </summary>
        public string TextColor { get; set; }

        /// <summary>
        /// Draws only the outline of the text, in OutlineColor
        /// </summary>
        public bool Outline { get; set; }

        public string OutlineColor { get; set; }

        public double TextCorrection { get; set; }

        public double UnderlinePosition { get; set; }

        public double UnderlineThickness { get; set; }
    }
}
