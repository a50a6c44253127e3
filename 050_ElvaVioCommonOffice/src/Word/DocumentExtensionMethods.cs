using System;
using System.Windows.Forms;
using ElvaVio.Common.Windows;
using Microsoft.Office.Interop.Word;

namespace ElvaVio.Common.Office.Word
{
    /// <summary>
    /// Provides extension methods for the <see cref="_Document"/> type.
    /// </summary>
    public static class DocumentExtensionMethods
    {
        /// <summary>
        /// Gets the window handle of the provided <see cref="_Document"/>.
        /// </summary>
        /// <param name="document">The <see cref="_Document"/>.</param>
        /// <returns>The handle of the document's active window.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="document"/> cannot be <c>null</c>.</exception>
        public static Int32 GetWindowHandle(this _Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            return document.ActiveWindow.Hwnd;
        }

        /// <summary>
        /// Gets the window of the provided <see cref="_Document"/>.
        /// </summary>
        /// <param name="document">The <see cref="_Document"/>.</param>
        /// <returns>The document's active window.</returns>
        public static IWin32Window GetWindow(this _Document document)
        {
            return new Win32Window(new IntPtr(document.GetWindowHandle()));
        }

        /// <summary>
        /// Gets the top-level window that holds the window of the provided <see cref="_Document"/>.
        /// </summary>
        /// <param name="document">The <see cref="_Document"/>.</param>
        /// <returns>The top-level window of the document.</returns>
        public static IWin32Window GetUpperWindow(this _Document document)
        {
            return new Win32Window(NativeMethods.GetAncestor(new IntPtr(document.GetWindowHandle()), NativeMethods.GA_ROOT));
        }
    }
}
