using System;
using System.Windows.Media;
using NovaPDFComponent.FontComponentNamespace;
using NovaPDFUtils.NovaCustomControls;
using WAFramework;

namespace NovaPDFComponent.TextWatermarksComponentNamespace
{
    /// <summary>
    /// The text watermarks of a profile
    /// </summary>
    public class TextWatermarksComponent : Component
    {
        public TextWatermarksComponent()
        {
            GUID = new Guid("fc4a8291e1c94448b8d8152445009d12");
        }

        /// <summary>
        /// The current preset's text, drawn by a TextFormatter
        /// </summary>
        public override object GetPreview(double width, double height)
        {
            TextWatermarksPreset preset = CurrentPreset as TextWatermarksPreset;
            if (preset == null)
            {
                return null;
            }
            TextFormatter formatter = new TextFormatter()
            {
                Text = preset.Text,
                FontName = preset.FontName,
                FontSize = preset.FontSize,
                Bold = (preset.FontStyle & FontStyle.Bold) != 0,
                Italic = (preset.FontStyle & FontStyle.Italic) != 0,
                Underline = (preset.FontStyle & FontStyle.Underline) != 0,
                Strikeout = (preset.FontStyle & FontStyle.Strikeout) != 0,
                Outline = preset.Outline
            };
            if (preset.Outline)
            {
                formatter.Fill = Brushes.Transparent;
                formatter.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(preset.OutlineColor));
            }
            else
            {
                formatter.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(preset.TextColor));
            }
            formatter.BuildGeometry();
            return formatter;
        }
    }
}
