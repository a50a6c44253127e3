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

        internal WindowClass(DocumentClass document)
        {
            this.document = document;
        }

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
