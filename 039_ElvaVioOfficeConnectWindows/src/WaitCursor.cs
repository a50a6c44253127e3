namespace ElvaVio.OfficeConnect.Windows
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the Windows Forms wait cursor until it is disposed; the previous cursor is then
    /// restored.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previousCursor;

        public WaitCursor()
        {
            this.previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = this.previousCursor;
        }
    }
}
