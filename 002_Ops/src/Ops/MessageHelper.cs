using System;
using System.Runtime.InteropServices;

namespace Ops
{
    /// <summary>
    /// Window messages the product's programs send each other
    /// </summary>
    public static class MessageHelper
    {
        public const int HWND_BROADCAST = 0xffff;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", EntryPoint = "SendNotifyMessage", SetLastError = true)]
        private static extern bool SendNotifyMessageNative(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sends the message without waiting for it to be processed (HWND_BROADCAST: to every top-level window)
        /// </summary>
        public static bool SendNotifyMessage(uint hWnd, uint msg, int wParam, int lParam)
        {
            return SendNotifyMessageNative(new IntPtr(hWnd), msg, new IntPtr(wParam), new IntPtr(lParam));
        }
    }
}
