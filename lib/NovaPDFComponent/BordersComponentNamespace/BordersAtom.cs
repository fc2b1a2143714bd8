using System.Windows.Controls;
using System.Windows.Data;
using WAFramework;

namespace NovaPDFComponent.BordersComponentNamespace
{
    /// <summary>
    /// Turns the border of the selected layout object on or off (binds UseBorderView of the LayoutComponent in the DataContext)
    /// </summary>
    public class BordersAtom : Atom
    {
        public BordersAtom()
        {
            CheckBox useBorder = new CheckBox() { Name = "UseBorderCheckBox", Content = "Use border" };
            useBorder.SetBinding(CheckBox.IsCheckedProperty, new Binding("UseBorderView") { Mode = BindingMode.TwoWay });
            Content = useBorder;
        }
    }
}
