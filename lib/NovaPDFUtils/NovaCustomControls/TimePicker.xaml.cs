using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NovaPDFUtils.NovaCustomControls
{
    /// <summary>
    /// Interaction logic for TimePicker.xaml: a time of day the user types as HH:mm, or steps by minutes with the arrow keys.
    /// </summary>
    public partial class TimePicker : UserControl
    {
        private const string TIME_FORMAT = @"hh\:mm";

        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register("SelectedTime", typeof(TimeSpan), typeof(TimePicker),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged, CoerceSelectedTime));

        public static readonly RoutedEvent SelectedTimeChangedEvent = EventManager.RegisterRoutedEvent("SelectedTimeChanged", RoutingStrategy.Bubble,
            typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public event TimeSelectedChangedEventHandler SelectedTimeChanged
        {
            add { AddHandler(SelectedTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedTimeChangedEvent, value); }
        }

        public TimePicker()
        {
            InitializeComponent();
            ShowTime();
        }

        private static object CoerceSelectedTime(DependencyObject d, object value)
        {
            // keep the time within one day
            long minutes = (long)((TimeSpan)value).TotalMinutes % (24 * 60);
            return TimeSpan.FromMinutes(minutes < 0 ? minutes + 24 * 60 : minutes);
        }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker picker = (TimePicker)d;
            picker.ShowTime();
            picker.RaiseEvent(new TimeSelectedChangedRoutedEventArgs(SelectedTimeChangedEvent, (TimeSpan)e.OldValue, (TimeSpan)e.NewValue));
        }

        private void ShowTime()
        {
            TimeTextBox.Text = SelectedTime.ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        private void ReadText()
        {
            TimeSpan time;
            if (TimeSpan.TryParseExact(TimeTextBox.Text.Trim(), new[] { TIME_FORMAT, @"h\:mm" }, CultureInfo.InvariantCulture, out time))
                SelectedTime = time;
            ShowTime();
        }

        private void TimeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ReadText();
        }

        private void TimeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                ReadText();
                SelectedTime = SelectedTime.Add(TimeSpan.FromMinutes(e.Key == Key.Up ? 1 : -1));
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                ReadText();
            }
        }
    }
}
