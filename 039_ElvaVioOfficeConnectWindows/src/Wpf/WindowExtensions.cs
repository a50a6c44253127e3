namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// Shows WPF windows over a Win32 owner window, such as the host application's main window.
    /// </summary>
    public static class WindowExtensions
    {
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const int WM_SETICON = 0x0080;

        /// <summary>
        /// Shows the window as a modal dialog owned by the given window handle.
        /// </summary>
        public static bool? ShowDialog(this Window window, IntPtr ownerHandle)
        {
            return window.ShowDialog(ownerHandle, false);
        }

        /// <summary>
        /// Shows the window as a modal dialog owned by the given window handle, centered on the
        /// owner when <paramref name="centerOnOwner"/> is true.
        /// </summary>
        public static bool? ShowDialog(this Window window, IntPtr ownerHandle, bool centerOnOwner)
        {
            SetOwner(window, ownerHandle, centerOnOwner);
            return window.ShowDialog();
        }

        /// <summary>
        /// Shows the window as a modal dialog owned by the given Win32 window.
        /// </summary>
        public static bool? ShowDialog(this Window window, System.Windows.Forms.IWin32Window owner, bool centerOnOwner)
        {
            return window.ShowDialog(owner?.Handle ?? IntPtr.Zero, centerOnOwner);
        }

        /// <summary>
        /// Shows the window without waiting, owned by the given window handle.
        /// </summary>
        public static void Show(this Window window, IntPtr ownerHandle)
        {
            SetOwner(window, ownerHandle, false);
            window.Show();
        }

        /// <summary>
        /// Removes the icon from the window's title bar.
        /// </summary>
        public static void HideIcon(this Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            window.SourceInitialized += (sender, e) =>
            {
                var handle = new WindowInteropHelper(window).Handle;
                SetWindowLong(handle, GWL_EXSTYLE, GetWindowLong(handle, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME);
                SendMessage(handle, WM_SETICON, new IntPtr(1), IntPtr.Zero);
                SendMessage(handle, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
                SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
            };
        }

        /// <summary>
        /// Removes the minimize and maximize buttons from the window's title bar.
        /// </summary>
        public static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            window.SourceInitialized += (sender, e) =>
            {
                var handle = new WindowInteropHelper(window).Handle;
                SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
            };
        }

        private static void SetOwner(Window window, IntPtr ownerHandle, bool centerOnOwner)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            if (ownerHandle != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = ownerHandle;
                if (centerOnOwner)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            else if (centerOnOwner)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, int flags);
    }
}
