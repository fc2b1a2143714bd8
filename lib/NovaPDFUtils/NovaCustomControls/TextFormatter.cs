using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace NovaPDFUtils.NovaCustomControls
{
    /// <summary>
    /// Draws a text as a geometry: filled with Stroke, or, when Outline is set, filled with Fill and outlined with Stroke.
    /// MinWidth and MinHeight take the size of the text.
    /// </summary>
    public class TextFormatter : FrameworkElement
    {
        private Geometry _textGeometry;

        public TextFormatter()
        {
            Text = string.Empty;
            FontName = "Arial";
            FontSize = 12;
            Fill = Brushes.Transparent;
            Stroke = Brushes.Black;
            StrokeThickness = 1;
        }

        public string Text { get; set; }

        public string FontName { get; set; }

        public double FontSize { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool Underline { get; set; }

        public bool Strikeout { get; set; }

        public bool Outline { get; set; }

        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        /// <summary>
        /// The geometry of the text, built from the values above
        /// </summary>
        public Geometry TextGeometry
        {
            get
            {
                if (_textGeometry == null)
                {
                    BuildGeometry();
                }
                return _textGeometry;
            }
        }

        /// <summary>
        /// Builds the geometry again after the values changed
        /// </summary>
        public void BuildGeometry()
        {
            Typeface typeface = new Typeface(new FontFamily(FontName), Italic ? FontStyles.Italic : FontStyles.Normal,
                Bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            FormattedText formattedText = new FormattedText(Text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                typeface, FontSize, Stroke, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            TextDecorationCollection decorations = new TextDecorationCollection();
            if (Underline)
            {
                decorations.Add(TextDecorations.Underline);
            }
            if (Strikeout)
            {
                decorations.Add(TextDecorations.Strikethrough);
            }
            formattedText.SetTextDecorations(decorations);

            _textGeometry = formattedText.BuildGeometry(new Point(0, 0));
            MinWidth = formattedText.WidthIncludingTrailingWhitespace;
            MinHeight = formattedText.Height;
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(MinWidth, MinHeight);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawGeometry(Outline ? Fill : Stroke, Outline ? new Pen(Stroke, StrokeThickness) : null, TextGeometry);
        }
    }
}
