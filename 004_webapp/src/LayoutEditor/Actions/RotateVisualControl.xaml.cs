/*
 * Shows, hides and sizes a single rotation handle, rtr, for a layout component; the control's own
 * Width and Height follow the handle so it scales with the editor zoom.
 */
using System.Windows.Controls;

namespace LayoutEditor
{
    /// <summary>
    /// Interaction logic for RotateVisualControl.xaml
    /// </summary>
    public partial class RotateVisualControl : UserControl
    {
        public RotateVisualControl()
        {
            InitializeComponent();
        }

        public void HideTransformControl()
        {
            rtr.Visibility = System.Windows.Visibility.Hidden;
        }

        public void ShowTransformControl()
        {
            rtr.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Example: zoom 1.5 and size 10 give a 15 by 15 handle, and the control takes the same
        /// size.
        /// </summary>
        public  void SetVisualControlSize(double zoom, double rotateVisualControlSize)
        {
            rtr.Width = zoom * rotateVisualControlSize;
            rtr.Height = zoom * rotateVisualControlSize;
            this.Width = rtr.Width;
            this.Height = rtr.Height;
        }

    }
}
