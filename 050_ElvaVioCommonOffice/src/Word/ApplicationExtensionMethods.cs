using System;
using System.Windows.Forms;
using ElvaVio.Common.Windows;
using Application = Microsoft.Office.Interop.Word.Application;

namespace ElvaVio.Common.Office.Word
{
    /// <summary>
    /// Provides extension methods for the Word <see cref="Application"/> type.
    /// </summary>
    public static class ApplicationExtensionMethods
    {
        /// <summary>
        /// Gets the window handle of the provided <see cref="Application"/>.
        /// </summary>
        /// <param name="application">The <see cref="Application"/>.</param>
        /// <returns>The handle of the application's active window.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="application"/> cannot be <c>null</c>.</exception>
        public static Int32 GetWindowHandle(this Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            return application.ActiveWindow.Hwnd;
        }

        /// <summary>
        /// Gets the window of the provided <see cref="Application"/>.
        /// </summary>
        /// <param name="application">The <see cref="Application"/>.</param>
        /// <returns>The application's active window.</returns>
        public static IWin32Window GetWindow(this Application application)
        {
            return new Win32Window(new IntPtr(application.GetWindowHandle()));
        }
    }
}
