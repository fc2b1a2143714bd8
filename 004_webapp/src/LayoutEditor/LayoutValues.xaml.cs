/*
 * Atom that turns clicks from toggle buttons inside it into its own bubbling
 * LayoutDropDownButtonClick routed event, which LayoutEditorControl subscribes to when it builds
 * the interface.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NovaPDFComponent;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFUtils.NovaUtil;
using WAFramework;
using System.CodeDom.Compiler;
using System.Windows.Markup;

namespace LayoutEditor
{
    public partial class LayoutValues : Atom
    {
        public static readonly RoutedEvent LayoutDropDownButtonClickEvent = EventManager.RegisterRoutedEvent ("LayoutDropDownButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ToggleButton));

        /// <summary>
        /// The event only forwards to AddHandler and RemoveHandler, so handlers are kept in this
        /// element's routed-event store.
        /// </summary>
        public event RoutedEventHandler LayoutDropDownButtonClick
        {
            add
            {
                AddHandler(LayoutDropDownButtonClickEvent, value);
            }
            remove
            {
                RemoveHandler(LayoutDropDownButtonClickEvent, value);
            }
        }

        public LayoutValues()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Ignores clicks whose original source is not a ToggleButton; otherwise it re-tags the
        /// same arguments with the new routed event and raises them from this control.
        /// </summary>
        private void LayoutDropDownButton_Click (object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is ToggleButton)
            {
                RoutedEvent routedEvent = LayoutDropDownButtonClickEvent;
                e.RoutedEvent = routedEvent;
                RaiseEvent(e);
            }
        }
    }
}
