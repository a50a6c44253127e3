using System;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Subclasses an unmanaged window, so that a callback sees each message the window receives before
    /// the window handles it. A callback that disposes this object while handling a message keeps that
    /// message from the window.
    /// </summary>
    public sealed class NativeWindowEx : IDisposable
    {
        private readonly IntPtr subclassId;
        private readonly IntPtr windowHandle;
        private readonly SubclassProc subclassProc;

        // Kept in a field so that the delegate handed to the window lives as long as the subclass.
        private readonly NativeMethods.SubclassProcedure nativeSubclassProc;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeWindowEx"/> class and subclasses the window.
        /// </summary>
        /// <param name="subclassId">The subclass identifier.</param>
        /// <param name="windowHandle">The handle of the window to subclass.</param>
        /// <param name="subclassProc">The callback that receives the messages.</param>
        public NativeWindowEx(IntPtr subclassId, IntPtr windowHandle, SubclassProc subclassProc)
        {
            this.subclassId = subclassId;
            this.windowHandle = windowHandle;
            this.subclassProc = subclassProc ?? throw new ArgumentNullException(nameof(subclassProc));
            this.nativeSubclassProc = this.WindowProc;

            NativeMethods.SetWindowSubclass(windowHandle, this.nativeSubclassProc, subclassId, IntPtr.Zero);
        }

        /// <summary>
        /// Removes the subclass from the window.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            NativeMethods.RemoveWindowSubclass(this.windowHandle, this.nativeSubclassProc, this.subclassId);
        }

        private IntPtr WindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData)
        {
            int result = this.subclassProc(hWnd, new IntPtr(msg), wParam, lParam, uIdSubclass, dwRefData);

            if (this.disposed)
            {
                return new IntPtr(result);
            }

            return NativeMethods.DefSubclassProc(hWnd, msg, wParam, lParam);
        }
    }
}
