using System.Windows;
using System.Windows.Controls;

namespace ActivationClientLibrary.UserControls
{
    /// <summary>
    /// Title shown at the top of a page of the activation window.
    /// </summary>
    public class PageHeader : UserControl
    {
        public static readonly DependencyProperty PageTitleProperty = DependencyProperty.Register("PageTitle", typeof(string), typeof(PageHeader),
            new PropertyMetadata(string.Empty, (d, e) => ((d as PageHeader).Content as TextBlock).Text = e.NewValue as string));

        public PageHeader()
        {
            Content = new TextBlock { FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 12), TextWrapping = TextWrapping.Wrap };
        }

        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }
    }
}
