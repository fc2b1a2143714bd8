/*
 * Groups the three parts of one preview, a grid container, a layout component and a border
 * rectangle, and creates a fresh instance of each so none is null after construction.
 */
using NovaPDFComponent.LayoutComponentNamespace;
using WAFramework;
using System.Windows.Shapes;

namespace LayoutEditor
{
    public class PreviewData
    {
        public PreviewData ()
        {
            PreviewGrid = new GridContainer ();
            PreviewComponent = new LayoutComponent ();
            PreviewBorder = new Rectangle();
        }

        public GridContainer PreviewGrid
        {
            get;
            set;
        }

        public LayoutComponent PreviewComponent
        {
            get;
            set;
        }

        public Rectangle PreviewBorder
        {
            get;
            set;
        }
    }
}
