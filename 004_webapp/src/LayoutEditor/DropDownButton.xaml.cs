using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WAFramework;

namespace LayoutEditor
{
    /// <summary>
    /// A toolbar button that shows its ItemsList in a popup list; picking an item raises DropDownListSelectionChanged
    /// </summary>
    public partial class DropDownButton : Atom
    {
        public static readonly RoutedEvent DropDownButtonClickEvent = EventManager.RegisterRoutedEvent ("DropDownButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (DropDownButton));
        public static readonly RoutedEvent DropDownListSelectionChangedEvent = EventManager.RegisterRoutedEvent ("DropDownListSelectionChanged", RoutingStrategy.Bubble, typeof (SelectionChangedEventHandler), typeof (DropDownButton));
        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent ("NewButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (DropDownButton));
        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent ("ManageButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (DropDownButton));

        private Collection<DropDownItemTemplate> _itemsList;

        public DropDownButton ()
        {
            PopupWidth = double.NaN;
            ChangePopupOffset = true;
            this.InitializeComponent ();
            SetLinkVisibility (false);
        }

        public event RoutedEventHandler DropDownButtonClick
        {
            add { AddHandler (DropDownButtonClickEvent, value); }
            remove { RemoveHandler (DropDownButtonClickEvent, value); }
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
            }
        }

        /// <summary>
        /// The width of the popup (NaN: as wide as its items)
        /// </summary>
        public double PopupWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Aligns the popup's right edge with the button's when the popup has a width
        /// </summary>
        public bool ChangePopupOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Shows or hides the New and Manage links under the list
        /// </summary>
        public void SetLinkVisibility (bool isVisible)
        {
            NewButton.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            ManageButton.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DropDownButton_Click (object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RaiseEvent (new RoutedEventArgs (DropDownButtonClickEvent, dropDownButton));
        }

        private void Popup_Opened (object sender, System.EventArgs e)
        {
            popupBorder.Width = PopupWidth;
            popup.HorizontalOffset = (ChangePopupOffset && !double.IsNaN (PopupWidth)) ? dropDownButton.ActualWidth - PopupWidth : 0;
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
