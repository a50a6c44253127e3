using System;
using System.Runtime.InteropServices;

namespace ElvaVio.Common.Office.Word
{
    /// <summary>
    /// The Win32 functions the Word extension methods call.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Asks <see cref="GetAncestor"/> for the root window, found by walking the chain of parent windows.
        /// </summary>
        internal const uint GA_ROOT = 2;

        /// <summary>
        /// Gets an ancestor of a window.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);
    }
}
