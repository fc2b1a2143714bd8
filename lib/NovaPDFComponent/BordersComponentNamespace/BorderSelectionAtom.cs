using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using WAFramework;

namespace NovaPDFComponent.BordersComponentNamespace
{
    /// <summary>
    /// Chooses a border among the presets of the BordersComponent in the DataContext (binds Presets and SelectedPreset)
    /// </summary>
    public class BorderSelectionAtom : Atom
    {
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderSelectionAtom));

        protected readonly StackPanel Panel;

        public BorderSelectionAtom()
        {
            ComboBox presets = new ComboBox() { Name = "PresetsComboBox", DisplayMemberPath = "Metadata.Name", MinWidth = 120 };
            presets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Presets"));
            presets.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedPreset") { Mode = BindingMode.TwoWay });
            presets.SelectionChanged += Presets_SelectionChanged;

            Panel = new StackPanel() { Orientation = Orientation.Horizontal };
            Panel.Children.Add(presets);
            Content = Panel;
        }

        /// <summary>
        /// Raised when another border is selected
        /// </summary>
        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        private void Presets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (e.AddedItems.Count > 0)
            {
                RaiseEvent(new RoutedEventArgs(PresetSelectionChangedEvent, this));
            }
        }
    }
}
