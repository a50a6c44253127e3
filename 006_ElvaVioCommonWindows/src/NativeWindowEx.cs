using System;
using System.Windows.Forms;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Subclasses an unmanaged window, so that a callback sees each message the window receives before
    /// the window handles it. A callback that disposes this object while handling a message keeps that
    /// message from the window.
    /// </summary>
    public sealed class NativeWindowEx : NativeWindow, IDisposable
    {
        private readonly IntPtr subclassId;
        private readonly SubclassProc subclassProc;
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
            this.subclassProc = subclassProc ?? throw new ArgumentNullException(nameof(subclassProc));
            this.AssignHandle(windowHandle);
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
            this.ReleaseHandle();
        }

        /// <inheritdoc />
        protected override void WndProc(ref Message m)
        {
            int result = this.subclassProc(m.HWnd, new IntPtr(m.Msg), m.WParam, m.LParam, this.subclassId, IntPtr.Zero);

            if (this.disposed)
            {
                m.Result = new IntPtr(result);
                return;
            }

            base.WndProc(ref m);
        }
    }
}
