// Stand-in for WAFramework's window-message helper (WAFramework can't be had): the user32 calls it wraps.
using System;
using System.Runtime.InteropServices;

namespace WAFramework
{
    public static class MessageHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        private static extern bool SendNotifyMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public static bool SendNotifyMessage(uint hWnd, uint msg, int wParam, int lParam)
        {
            return SendNotifyMessage(new IntPtr(hWnd), msg, new IntPtr(wParam), new IntPtr(lParam));
        }
    }
}
