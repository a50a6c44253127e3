using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Represents an object wrapping access to an unmanaged Win32 window. Compliments the <see cref="System.Windows.Forms.IWin32Window"/> and its 
    /// only implementer, the <see cref="System.Windows.Forms.NativeWindow"/>, both of which do not publicly expose functionality to be instantiated.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        #region Properties

        /// <summary>
        /// Returns a <see cref="System.Windows.Forms.NativeWindow"/> object wrapping the main window of the current process.
        /// </summary>
        public static Win32Window CurrentProcessWindow
        {
            get
            {
                // MainWindowHandle is IntPtr.Zero when the process has no visible main window, and
                // a new wrapper is made on every read.
                return new Win32Window(Process.GetCurrentProcess().MainWindowHandle);
            }
        }

        #endregion

        #region IWin32Window

        /// <summary>
        /// Provides access to the handle of the window embedded in the managed window object. This is the type internal implementation of the <see cref="System.Windows.Forms.IWin32Window"/> type.
        /// </summary>
        public IntPtr Handle { get; }

        #endregion

        #region C'tor

        /// <summary>
        /// Constructs a new <see cref="Win32Window"/> instance.
        /// </summary>
        /// <param name="windowHandle">The handle to the window that is to be wrapped in the current <see cref="Win32Window"/>.</param>
        public Win32Window(IntPtr windowHandle)
        {
            // The handle is not checked or owned; the window's lifetime stays with its creator.
            Handle = windowHandle;
        }

        #endregion
    }
}
