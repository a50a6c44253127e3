namespace ElvaVio.OfficeConnect.Windows.UpdateLauncher
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class providing native functions from Win32 API.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Gets the console window handle.
        /// </summary>
        /// <returns>Console window handle.</returns>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Changed console window visibility.
        /// </summary>
        /// <param name="hWnd">Window handle.</param>
        /// <param name="nCmdShow">Window command.</param>
        /// <returns>True if window is visible, otherwise false.</returns>
        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, ShowWindow nCmdShow);
    }
}
