using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using WAFramework;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    /// <summary>
    /// How a signature looks on the page: its image beside the signature's name, in a frame
    /// </summary>
    public class PreviewAtom : Atom
    {
        /// <summary>
        /// Default size of a signature on the page (DIP)
        /// </summary>
        public const double SignatureWidth = 379.22;
        public const double SignatureHeight = 105.84;

        public PreviewAtom(SignaturesPreset preset)
        {
            Width = SignatureWidth;
            Height = SignatureHeight;

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            if (!string.IsNullOrEmpty(preset.ImageFileName))
            {
                Image image = new Image() { Source = ImageWatermarksComponent.LoadImage(preset.ImageFileName), Stretch = Stretch.Uniform, MaxWidth = SignatureWidth / 2 };
                grid.Children.Add(image);
            }
            TextBlock text = new TextBlock() { Text = preset.Metadata.Name, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };
            Grid.SetColumn(text, 1);
            grid.Children.Add(text);

            Content = new Border() { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = grid };
        }
    }
}
