// Stand-in for the Window interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; WindowClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The window of a document.
    /// </summary>
    public interface Window
    {
        /// <summary>
        /// Gets the view settings of the window.
        /// </summary>
        View View { get; }

        /// <summary>
        /// Gets the handle of the window.
        /// </summary>
        int Hwnd { get; }

        /// <summary>
        /// Gives the window the keyboard focus.
        /// </summary>
        void SetFocus();

        /// <summary>
        /// Scrolls the window to show a range.
        /// </summary>
        /// <param name="obj">The range.</param>
        /// <param name="Start">Not used by the stand-in.</param>
        void ScrollIntoView(object obj, object Start = null);
    }
}
