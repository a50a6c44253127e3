/*
 * Replaces Mouse.OverrideCursor on the dispatcher's thread at construction and restores the
 * earlier value on Dispose, so a using block shows a busy cursor over its body. Nested instances
 * restore correctly only when disposed in reverse order.
 */
namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Overrides the WPF mouse cursor, by default with the wait cursor, until it is disposed;
    /// the previous override is then restored.
    /// </summary>
    public sealed class WpfOverrideCursor : IDisposable
    {
        private readonly Dispatcher dispatcher;
        private readonly Cursor previousCursor;
        private bool disposed;

        public WpfOverrideCursor()
            : this(Dispatcher.CurrentDispatcher)
        {
        }

        public WpfOverrideCursor(Dispatcher dispatcher)
            : this(dispatcher, Cursors.Wait)
        {
        }

        public WpfOverrideCursor(Dispatcher dispatcher, Cursor cursor)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            // Reading and replacing happen in one Invoke call; the returned earlier cursor,
            // possibly null, is what Dispose puts back.
            this.previousCursor = this.dispatcher.Invoke(() =>
            {
                var previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = cursor;
                return previous;
            });
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            // Set before restoring, so a second Dispose does nothing.
            this.disposed = true;
            this.dispatcher.Invoke(() => Mouse.OverrideCursor = this.previousCursor);
        }
    }
}
