using System;
using System.Windows;

namespace NovaPDFUtils.NovaCustomControls
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);

    /// <summary>
    /// Arguments of TimePicker.SelectedTimeChanged: the time before and after the change.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSpan OldTime { get; private set; }
        public TimeSpan NewTime { get; private set; }

        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, TimeSpan oldTime, TimeSpan newTime)
            : base(routedEvent)
        {
            OldTime = oldTime;
            NewTime = newTime;
        }
    }
}
