using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NovaPDFComponent.LayoutComponentNamespace;
using WAFramework;

namespace NovaPDFComponent.OverlaysComponentNamespace
{
    /// <summary>
    /// The overlays of a profile
    /// </summary>
    public class OverlaysComponent : Component
    {
        public OverlaysComponent()
        {
            GUID = new Guid("19065584fe214478a84b4b92f8732e4e");
        }

        /// <summary>
        /// The current overlay over a whole form, in a GridContainer of the form's size
        /// </summary>
        /// <param name="width">form width, thousandths of a millimeter</param>
        /// <param name="height">form height, thousandths of a millimeter</param>
        public override object GetPreview(double width, double height)
        {
            OverlaysPreset preset = CurrentPreset as OverlaysPreset;
            if (preset == null)
            {
                return null;
            }
            GridContainer grid = new GridContainer() { ObjectType = ObjectType.Overlay, Width = Convertors.MillimetersToDIP(width / 1000), Height = Convertors.MillimetersToDIP(height / 1000) };
            grid.Children.Add(new Rectangle() { Stroke = Brushes.SteelBlue, StrokeThickness = 2, StrokeDashArray = new DoubleCollection() { 4, 2 }, Fill = new SolidColorBrush(Color.FromArgb(0x20, 0x46, 0x82, 0xB4)) });
            string name = string.IsNullOrEmpty(preset.FileName) ? preset.Metadata.Name : System.IO.Path.GetFileName(preset.FileName);
            grid.Children.Add(new TextBlock() { Text = name, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Foreground = Brushes.SteelBlue });
            return grid;
        }
    }
}
