using System;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Provides the handle of a window, for example the parent of a dialog that is about to be shown.
    /// </summary>
    public interface IWindowInfoProvider
    {
        /// <summary>
        /// Gets the handle of the window.
        /// </summary>
        IntPtr WindowHandle { get; }
    }
}
