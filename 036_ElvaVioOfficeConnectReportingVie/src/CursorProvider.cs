using System;
using System.Windows.Input;
using System.Windows.Threading;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Supplies override cursors on the dispatcher of the windows that show them; disposing the
    /// returned cursor puts the previous cursor back.
    /// </summary>
    public class CursorProvider : ICursorProvider
    {
        private readonly Dispatcher dispatcher;

        public CursorProvider(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        public WpfOverrideCursor GetWaitCursor()
        {
            return new WpfOverrideCursor(this.dispatcher, Cursors.Wait);
        }

        public WpfOverrideCursor GetDefaultCursor()
        {
            return new WpfOverrideCursor(this.dispatcher, Cursors.Arrow);
        }
    }
}
