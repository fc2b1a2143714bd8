using System.Windows.Media;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// The transforms that place a layout object (or its border, or its visual controls) on the page:
    /// resized, then rotated, then moved, in this order in the group
    /// </summary>
    public class TransformGroupData
    {
        public TransformGroupData()
        {
            this.ResizeTransformView = new ScaleTransform();
            this.RotateTransformView = new RotateTransform();
            this.TranslateTransformView = new TranslateTransform();
            this.TransformGroupView = new TransformGroup();
            this.TransformGroupView.Children.Add(this.ResizeTransformView);
            this.TransformGroupView.Children.Add(this.RotateTransformView);
            this.TransformGroupView.Children.Add(this.TranslateTransformView);
        }

        public ScaleTransform ResizeTransformView { get; private set; }

        public RotateTransform RotateTransformView { get; private set; }

        public TranslateTransform TranslateTransformView { get; private set; }

        public TransformGroup TransformGroupView { get; private set; }
    }
}
