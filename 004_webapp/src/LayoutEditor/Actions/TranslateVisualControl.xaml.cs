/*
 * Builds the translate control from its XAML through InitializeComponent; it has no sizing or
 * visibility logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace LayoutEditor
{
    /// <summary>
    /// Interaction logic for TranslateVisualControl.xaml
    /// </summary>
    public partial class TranslateVisualControl : UserControl
    {
        public TranslateVisualControl()
        {
            InitializeComponent();
        }
    }
}
