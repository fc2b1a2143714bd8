using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NovaPDFUtils.NovaCustomControls
{
    /// <summary>
    /// Interaction logic for NumericSpin.xaml: a whole number the user types or steps with the up and down buttons.
    /// </summary>
    public partial class NumericSpin : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(NumericSpin),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public event EventHandler ValueChangedEvent;

        private int minimum;
        private int maximum;

        //the value is coerced again into new limits, whether they are set before or after it
        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; CoerceValue(ValueProperty); }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; CoerceValue(ValueProperty); }
        }

        public int Increment { get; set; }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public NumericSpin()
        {
            InitializeComponent();

            Minimum = int.MinValue;
            Maximum = int.MaxValue;
            Increment = 1;
            ShowValue();
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            NumericSpin spin = (NumericSpin)d;
            return Math.Max(spin.Minimum, Math.Min(spin.Maximum, (int)value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericSpin spin = (NumericSpin)d;
            spin.ShowValue();
            if (spin.ValueChangedEvent != null)
                spin.ValueChangedEvent(spin, EventArgs.Empty);
        }

        private void ShowValue()
        {
            ValueTextBox.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        private void ReadText()
        {
            int number;
            if (int.TryParse(ValueTextBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out number))
                Value = number;
            ShowValue();
        }

        private void Step(int delta)
        {
            ReadText();
            Value = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)Value + delta));
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            Step(Increment);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Step(-Increment);
        }

        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ReadText();
        }

        private void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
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
