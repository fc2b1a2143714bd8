/*
 * Drives eight resize handles around a layout component, showing or hiding them together and
 * sizing them for the editor zoom. Each handle becomes a square of zoom times the base size. Each
 * also gets a negative margin of half that size on its outer sides, so it sits centred over the
 * edge or corner it belongs to rather than lying inside the bounds.
 */
using System.Windows;
using System.Windows.Controls;

namespace LayoutEditor
{
    /// <summary>
    /// Interaction logic for ScaleVisualControl.xaml
    /// </summary>
    public partial class ScaleVisualControl : UserControl
    {
        public ScaleVisualControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the handles' layout space, so hiding them does not shift
        /// the control's layout.
        /// </summary>
        public void HideTransformControl()
        {
            bl.Visibility = Visibility.Hidden;
            tr.Visibility = Visibility.Hidden;
            tc.Visibility = Visibility.Hidden;
            br.Visibility = Visibility.Hidden;
            tl.Visibility = Visibility.Hidden;
            cr.Visibility = Visibility.Hidden;
            cl.Visibility = Visibility.Hidden;
            bc.Visibility = Visibility.Hidden;
        }

        public void ShowTransformControl()
        {
            bl.Visibility = Visibility.Visible;
            tr.Visibility = Visibility.Visible;
            tc.Visibility = Visibility.Visible;
            br.Visibility = Visibility.Visible;
            tl.Visibility = Visibility.Visible;
            cr.Visibility = Visibility.Visible;
            cl.Visibility = Visibility.Visible;
            bc.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Every margin is computed from br.Width, so br must be sized first; the other handles
        /// reuse that value because all eight get the same width.
        /// </summary>
        public void SetVisualControlSize(double zoom, double scaleVisualControlSize)
        {
            // Thickness is a struct, so one variable can be reused: each Margin assignment stores
            // a copy of its current four values.
            Thickness margin = new Thickness();

            br.Width = zoom * scaleVisualControlSize;
            br.Height = zoom * scaleVisualControlSize;
            margin.Left = 0;
            margin.Top = 0;
            // Example: zoom 2 and size 8 give a 16-unit handle and margins of -8, pulling it half
            // outside the right and bottom edges.
            margin.Right = -br.Width / 2;
            margin.Bottom = -br.Width / 2;
            br.Margin = margin;

            bc.Width = zoom * scaleVisualControlSize;
            bc.Height = zoom * scaleVisualControlSize;
            margin.Left = 0;
            margin.Top = 0;
            margin.Right = -br.Width / 2;
            margin.Bottom = -br.Width / 2;
            bc.Margin = margin;

            bl.Width = zoom * scaleVisualControlSize;
            bl.Height = zoom * scaleVisualControlSize;
            // Left-side handles take the negative offset on Left instead of Right.
            margin.Left = -br.Width / 2;
            margin.Top = 0;
            margin.Right = 0;
            margin.Bottom = -br.Width / 2;
            bl.Margin = margin;

            tr.Width = zoom * scaleVisualControlSize;
            tr.Height = zoom * scaleVisualControlSize;
            margin.Left = 0;
            // Top-side handles take the negative offset on Top instead of Bottom.
            margin.Top = -br.Width / 2;
            margin.Right = -br.Width / 2;
            margin.Bottom = 0;
            tr.Margin = margin;

            tc.Width = zoom * scaleVisualControlSize;
            tc.Height = zoom * scaleVisualControlSize;
            margin.Left = 0;
            margin.Top = -br.Width / 2;
            margin.Right = -br.Width / 2;
            margin.Bottom = 0;
            tc.Margin = margin;

            tl.Width = zoom * scaleVisualControlSize;
            tl.Height = zoom * scaleVisualControlSize;
            margin.Left = -br.Width / 2;
            margin.Top = -br.Width / 2;
            margin.Right = 0;
            margin.Bottom = 0;
            tl.Margin = margin;

            cr.Width = zoom * scaleVisualControlSize;
            cr.Height = zoom * scaleVisualControlSize;
            margin.Left = 0;
            margin.Top = -br.Width / 2;
            margin.Right = -br.Width / 2;
            margin.Bottom = 0;
            cr.Margin = margin;

            cl.Width = zoom * scaleVisualControlSize;
            cl.Height = zoom * scaleVisualControlSize;
            margin.Left = -br.Width / 2;
            margin.Top = -br.Width / 2;
            margin.Right = 0;
            margin.Bottom = 0;
            cl.Margin = margin;
        }
    }
}
