using System;
using System.Windows;
using System.Windows.Controls;

namespace Telemetry
{
    /// <summary>
    /// One control change recorded by ControlsManagement, until its window is saved or canceled.
    /// </summary>
    public class ControlData
    {
        public DateTime ChangeTime { get; set; }
        public Window Window { get; set; }
        public TabItem MainTab { get; set; }
        public TabItem SecondTab { get; set; }
        public string AdditionalInfo { get; set; }
        public string SecondAdditionalInfo { get; set; }
        public string Control { get; set; }
        public string Value { get; set; }
    }
}
