/*
 * Atom that turns a click on a Button inside it into its own bubbling LockButtonClick routed
 * event, which LayoutEditorControl subscribes to when it builds the interface.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace LayoutEditor
{
    public partial class LockButton : Atom
    {
        /// <summary>
        /// The owner type is Button, not LockButton.
        /// </summary>
        public static readonly RoutedEvent LockButtonClickEvent = EventManager.RegisterRoutedEvent ("LockButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (Button));

        public LockButton()
        {
            this.InitializeComponent();
        }

        public event RoutedEventHandler LockButtonClick
        {
            add
            {
                AddHandler(LockButtonClickEvent, value);
            }
            remove
            {
                RemoveHandler(LockButtonClickEvent, value);
            }
        }

        /// <summary>
        /// Passes on only clicks that originate from a Button, reusing the same arguments with
        /// LockButtonClickEvent set as their routed event.
        /// </summary>
        private void LockButton_Click (object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                RoutedEvent routedEvent = LockButtonClickEvent;
                e.RoutedEvent = routedEvent;
                RaiseEvent(e);
            }
        }
    }
}
