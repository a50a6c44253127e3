using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CrossfireDesigner
{
    /// <summary>
    /// The Win32 functions the add-in calls to see the keys pressed in Excel.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Asks <see cref="SetWindowsHookEx"/> for a hook that sees the keys a thread's windows get.
        /// </summary>
        internal const int WH_KEYBOARD = 2;

        /// <summary>
        /// The hook code of a key message that the thread takes from its queue.
        /// </summary>
        internal const int HC_ACTION = 0;

        /// <summary>
        /// The callback of a keyboard hook.
        /// </summary>
        internal delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Installs a hook procedure for the threads given.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        /// <summary>
        /// Removes a hook procedure installed by <see cref="SetWindowsHookEx"/>.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UnhookWindowsHookEx(IntPtr hhk);

        /// <summary>
        /// Passes the hook information to the next hook procedure in the chain.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Gets the window of the calling thread that has the keyboard focus.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetFocus();

        /// <summary>
        /// Gets the name of the class a window belongs to.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
    }
}
