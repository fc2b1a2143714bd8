using System;

namespace Telemetry
{
    /// <summary>
    /// Raised when a window is saved (OK): its recorded changes are sent.
    /// </summary>
    public class SaveEventDef
    {
        public delegate void SaveDelegate(object sender, EventArgs e, object info);
        public event SaveDelegate SaveEvent;

        /// <param name="info">The window that was saved</param>
        public void Save(object info)
        {
            if (SaveEvent != null)
                SaveEvent(this, EventArgs.Empty, info);
        }
    }
}
