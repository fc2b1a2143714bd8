using System;

namespace Telemetry
{
    /// <summary>
    /// Raised when a window is canceled: its recorded changes are dropped.
    /// </summary>
    public class CancelEventDef
    {
        public delegate void CancelDelegate(object sender, EventArgs e, object info);
        public event CancelDelegate CancelEvent;

        /// <param name="info">The window that was canceled</param>
        public void Cancel(object info)
        {
            if (CancelEvent != null)
                CancelEvent(this, EventArgs.Empty, info);
        }
    }
}
