// Stand-in for a Word document window (Microsoft.Office.Interop.Word). Word is a host program and
// cannot run here; this class has no user interface: it keeps the view settings, and focusing it
// makes its document the active one.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Window"/>.
    /// </summary>
    public class WindowClass : Window
    {
        private readonly DocumentClass document;

        private static int lastHandle;

        internal WindowClass(DocumentClass document)
        {
            this.document = document;
            this.Hwnd = System.Threading.Interlocked.Increment(ref lastHandle);
        }

        /// <summary>
        /// Gets the handle of the window: a number of its own for each window, as there is no real window.
        /// </summary>
        public int Hwnd { get; }

        /// <inheritdoc />
        public View View { get; } = new ViewClass();

        /// <inheritdoc />
        public void SetFocus()
        {
            this.document.Activate();
        }

        /// <inheritdoc />
        public void ScrollIntoView(object obj, object Start = null)
        {
            // Nothing is drawn: there is nothing to scroll.
        }
    }
}
