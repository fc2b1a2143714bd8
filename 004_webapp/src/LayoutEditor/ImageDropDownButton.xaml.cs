using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WAFramework;

namespace LayoutEditor
{
    /// <summary>
    /// A toolbar button that shows its ItemsList in a popup list beside a preview of the item under the mouse;
    /// picking an item raises DropDownListSelectionChanged
    /// </summary>
    public partial class ImageDropDownButton : Atom
    {
        public static readonly RoutedEvent ImageDropDownButtonClickEvent = EventManager.RegisterRoutedEvent ("ImageDropDownButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ImageDropDownButton));
        public static readonly RoutedEvent FocusedItemChangedEvent = EventManager.RegisterRoutedEvent ("FocusedItemChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ImageDropDownButton));
        public static readonly RoutedEvent DropDownListSelectionChangedEvent = EventManager.RegisterRoutedEvent ("DropDownListSelectionChanged", RoutingStrategy.Bubble, typeof (SelectionChangedEventHandler), typeof (ImageDropDownButton));
        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent ("NewButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ImageDropDownButton));
        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent ("ManageButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ImageDropDownButton));

        private Collection<DropDownItemTemplate> _itemsList;

        public ImageDropDownButton ()
        {
            this.InitializeComponent ();
            SetLinkVisibility (false);
        }

        public event RoutedEventHandler ImageDropDownButtonClick
        {
            add { AddHandler (ImageDropDownButtonClickEvent, value); }
            remove { RemoveHandler (ImageDropDownButtonClickEvent, value); }
        }

        public event RoutedEventHandler FocusedItemChanged
        {
            add { AddHandler (FocusedItemChangedEvent, value); }
            remove { RemoveHandler (FocusedItemChangedEvent, value); }
        }

        public event SelectionChangedEventHandler DropDownListSelectionChanged
        {
            add { AddHandler (DropDownListSelectionChangedEvent, value); }
            remove { RemoveHandler (DropDownListSelectionChangedEvent, value); }
        }

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler (NewButtonClickEvent, value); }
            remove { RemoveHandler (NewButtonClickEvent, value); }
        }

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler (ManageButtonClickEvent, value); }
            remove { RemoveHandler (ManageButtonClickEvent, value); }
        }

        /// <summary>
        /// The items shown in the popup list
        /// </summary>
        public Collection<DropDownItemTemplate> ItemsList
        {
            get
            {
                return _itemsList;
            }

            set
            {
                _itemsList = value;
                list.ItemsSource = value;
                PreviewImage.Content = null;
                PreviewDescription.Text = string.Empty;
            }
        }

        /// <summary>
        /// Shows or hides the New and Manage links under the list
        /// </summary>
        public void SetLinkVisibility (bool isVisible)
        {
            NewButton.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            ManageButton.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Centers the preview of the focused item in its container
        /// </summary>
        public void SetCenterContainerStyle ()
        {
            CenterContainer.VerticalAlignment = VerticalAlignment.Center;
            PreviewImage.HorizontalAlignment = HorizontalAlignment.Center;
            PreviewDescription.TextAlignment = TextAlignment.Center;
        }

        private void DropDownButton_Click (object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RaiseEvent (new RoutedEventArgs (ImageDropDownButtonClickEvent, dropDownButton));
        }

        private void ListItem_MouseEnter (object sender, MouseEventArgs e)
        {
            RaiseEvent (new RoutedEventArgs (FocusedItemChangedEvent, sender));
        }

        private void List_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            RaiseEvent (new SelectionChangedEventArgs (DropDownListSelectionChangedEvent, e.RemovedItems, e.AddedItems) { Source = list });
        }

        private void NewButton_Click (object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            popup.IsOpen = false;
            RaiseEvent (new RoutedEventArgs (NewButtonClickEvent, NewButton));
        }

        private void ManageButton_Click (object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            popup.IsOpen = false;
            RaiseEvent (new RoutedEventArgs (ManageButtonClickEvent, ManageButton));
        }
    }
}
