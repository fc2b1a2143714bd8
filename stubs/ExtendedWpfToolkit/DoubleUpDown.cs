// Stand-in for the Extended WPF Toolkit 1.x DoubleUpDown (Microsoft.Windows.Controls), which no registry here serves:
// a text box with up and down buttons holding a double, raising ValueChanged as the toolkit's does. Not the toolkit's code.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Microsoft.Windows.Controls
{
    public class DoubleUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(DoubleUpDown));

        private readonly TextBox textBox = new TextBox() { Name = "PART_TextBox", VerticalContentAlignment = VerticalAlignment.Center };

        public DoubleUpDown()
        {
            Minimum = double.MinValue;
            Maximum = double.MaxValue;
            Increment = 1;

            RepeatButton up = new RepeatButton() { Content = "\u25B2", FontSize = 6, Focusable = false };
            RepeatButton down = new RepeatButton() { Content = "\u25BC", FontSize = 6, Focusable = false };
            up.Click += (sender, e) => Step(Increment);
            down.Click += (sender, e) => Step(-Increment);

            Grid buttons = new Grid();
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            Grid.SetRow(down, 1);

            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(textBox);
            Content = panel;

            textBox.LostFocus += (sender, e) => ReadText();
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double Increment { get; set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            DoubleUpDown upDown = (DoubleUpDown)d;
            double? number = (double?)value;
            if (number == null)
                return null;
            return Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, number.Value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoubleUpDown upDown = (DoubleUpDown)d;
            upDown.ShowValue();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void Step(double delta)
        {
            ReadText();
            Value = (Value ?? 0) + delta;
        }

        private void ReadText()
        {
            double number;
            if (string.IsNullOrWhiteSpace(textBox.Text))
                Value = null;
            else if (double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                Value = number;
            ShowValue();
        }

        private void ShowValue()
        {
            textBox.Text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? Increment : -Increment);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                ReadText();
            }
        }
    }
}
