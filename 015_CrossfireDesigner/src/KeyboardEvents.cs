using System;
using System.Text;
using System.Windows.Forms;

namespace CrossfireDesigner
{
    /// <summary>
    /// The copy, cut and paste keys (Ctrl+C, Ctrl+X, Ctrl+V) pressed in Excel's worksheet window,
    /// seen through a keyboard hook on Excel's thread, the thread that creates this object. A key
    /// that a handler takes (returns true for) does not reach Excel.
    /// </summary>
    public sealed class KeyboardEvents : IKeyboardEvents, IDisposable
    {
        /// <summary>The window class of Excel's worksheet window.</summary>
        private const string WorksheetWindowClass = "EXCEL7";

        // Kept in a field so that the delegate handed to Windows lives as long as the hook.
        private readonly NativeMethods.HookProc hookProc;
        private IntPtr hook;

        public KeyboardEvents()
        {
            this.hookProc = this.HookProcedure;
            try
            {
#pragma warning disable CS0618 // Type or member is obsolete: the hook asks for the thread's Windows identifier.
                this.hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_KEYBOARD, this.hookProc, IntPtr.Zero, (uint)AppDomain.GetCurrentThreadId());
#pragma warning restore CS0618
            }
            catch (TypeLoadException)
            {
                // No Windows keyboard hooks on this system (no user32, or Mono's, which lacks them):
                // the events are not raised.
            }
        }

        public event Func<bool> Copy;

        public event Func<bool> Cut;

        public event Func<bool> Paste;

        /// <summary>
        /// Removes the hook.
        /// </summary>
        public void Dispose()
        {
            if (this.hook != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(this.hook);
                this.hook = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Raises the event of a copy, cut or paste key (the key with its modifier keys) and
        /// returns whether its handler has taken the key; any other key is not taken.
        /// </summary>
        internal bool OnKeyDown(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Control | Keys.C:
                    return this.Copy?.Invoke() ?? false;
                case Keys.Control | Keys.X:
                    return this.Cut?.Invoke() ?? false;
                case Keys.Control | Keys.V:
                    return this.Paste?.Invoke() ?? false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Windows calls this with the virtual key in wParam and, in bit 31 of lParam, whether the
        /// key is being released; a key pressed in the worksheet window is decided by
        /// <see cref="OnKeyDown"/>, and a taken key is kept from the window by returning nonzero.
        /// </summary>
        private IntPtr HookProcedure(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == NativeMethods.HC_ACTION && (lParam.ToInt64() & 0x80000000) == 0 && IsWorksheetWindow(NativeMethods.GetFocus()) &&
                this.OnKeyDown((Keys)wParam.ToInt32() | Control.ModifierKeys))
            {
                return new IntPtr(1);
            }

            return NativeMethods.CallNextHookEx(this.hook, nCode, wParam, lParam);
        }

        private static bool IsWorksheetWindow(IntPtr window)
        {
            var className = new StringBuilder(256);
            return NativeMethods.GetClassName(window, className, className.Capacity) > 0 && className.ToString() == WorksheetWindowClass;
        }
    }
}
