using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.BordersComponentNamespace
{
    /// <summary>
    /// The border selection with the buttons that create a new border and manage the borders
    /// </summary>
    public class BorderSelectionAtom2 : BorderSelectionAtom
    {
        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderSelectionAtom2));
        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderSelectionAtom2));

        public BorderSelectionAtom2()
        {
            Button newButton = new Button() { Name = "NewButton", Content = "New..." };
            newButton.Click += (sender, e) => RaiseEvent(new RoutedEventArgs(NewButtonClickEvent, this));
            Button manageButton = new Button() { Name = "ManageButton", Content = "Manage..." };
            manageButton.Click += (sender, e) => RaiseEvent(new RoutedEventArgs(ManageButtonClickEvent, this));
            Panel.Children.Add(newButton);
            Panel.Children.Add(manageButton);
        }

        /// <summary>
        /// Raised when the user asks for a new border
        /// </summary>
        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// Raised when the user asks to manage the borders
        /// </summary>
        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }
    }
}
