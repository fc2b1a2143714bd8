using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NovaPDFComponent.LayoutComponentNamespace;
using WAFramework;

namespace NovaPDFComponent.BordersComponentNamespace
{
    /// <summary>
    /// Turns the border of the selected layout object on or off and places it around or inside the object
    /// (binds UseBorderView and BorderPositionView of the LayoutComponent in the DataContext)
    /// </summary>
    public class BordersAtom : Atom
    {
        public BordersAtom()
        {
            CheckBox useBorder = new CheckBox() { Name = "UseBorderCheckBox", Content = "Use border" };
            useBorder.SetBinding(ToggleButton.IsCheckedProperty, new Binding("UseBorderView") { Mode = BindingMode.TwoWay });

            // position 0: around the object, 1: inside it
            ComboBox position = new ComboBox() { Name = "BorderPositionComboBox" };
            position.Items.Add("Around the object");
            position.Items.Add("Inside the object");
            position.SetBinding(Selector.SelectedIndexProperty, new Binding("BorderPositionView") { Mode = BindingMode.TwoWay, Converter = new IndexConverter() });
            position.SetBinding(IsEnabledProperty, new Binding("UseBorderView"));

            StackPanel panel = new StackPanel();
            panel.Children.Add(useBorder);
            panel.Children.Add(position);
            Content = panel;
        }
    }
}
