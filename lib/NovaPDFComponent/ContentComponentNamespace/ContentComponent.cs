using System;
using System.Windows.Media;
using System.Windows.Shapes;
using NovaPDFComponent.LayoutComponentNamespace;
using WAFramework;

namespace NovaPDFComponent.ContentComponentNamespace
{
    /// <summary>
    /// The content of a profile's pages
    /// </summary>
    public class ContentComponent : Component
    {
        public ContentComponent()
        {
            GUID = new Guid("3c7d5b0e9a2f4e61b8d4f0a1c2e3d4b5");
        }

        /// <summary>
        /// The printed content as a page of the form's size, in a GridContainer
        /// </summary>
        /// <param name="width">form width, thousandths of a millimeter</param>
        /// <param name="height">form height, thousandths of a millimeter</param>
        public override object GetPreview(double width, double height)
        {
            GridContainer grid = new GridContainer() { ObjectType = ObjectType.Content, Width = Convertors.MillimetersToDIP(width / 1000), Height = Convertors.MillimetersToDIP(height / 1000) };
            grid.Children.Add(new Rectangle() { Stroke = Brushes.Gray, StrokeThickness = 1, Fill = Brushes.Transparent });
            return grid;
        }
    }
}
