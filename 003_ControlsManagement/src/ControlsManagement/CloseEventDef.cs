using System;

namespace Telemetry
{
    /// <summary>
    /// Raised when the application closes: every recorded change is sent.
    /// </summary>
    public class CloseEventDef
    {
        public delegate void CloseDelegate(object sender, EventArgs e);
        public event CloseDelegate CloseEvent;

        public void Close()
        {
            if (CloseEvent != null)
                CloseEvent(this, EventArgs.Empty);
        }
    }
}
