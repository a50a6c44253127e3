using System;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Receives the messages of a window that a <see cref="NativeWindowEx"/> subclasses.
    /// </summary>
    /// <param name="hWnd">The handle of the window.</param>
    /// <param name="msg">The message number.</param>
    /// <param name="wParam">The first message parameter.</param>
    /// <param name="lParam">The second message parameter.</param>
    /// <param name="uIdSubclass">The subclass identifier.</param>
    /// <param name="dwRefData">The reference data.</param>
    /// <returns>The result of the message, used when the callback has removed the subclass.</returns>
    public delegate int SubclassProc(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData);
}
