/*
 * Supplies WPF override cursors to callers: a wait cursor and a default one.
 */
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface ICursorProvider
    {
        WpfOverrideCursor GetWaitCursor();

        WpfOverrideCursor GetDefaultCursor();
    }
}
