using System;
using System.Runtime.InteropServices;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The Win32 functions the Word designer calls.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Places a message in the message queue of the thread that created the window, and returns without waiting.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
