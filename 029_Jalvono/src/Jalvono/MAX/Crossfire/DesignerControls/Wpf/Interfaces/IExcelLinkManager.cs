/*
 * Holds a settable link creator presenter and applies or refreshes tree items against the given
 * root.
 */
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.Interfaces {
    public interface IExcelLinkManager {
        ILinkCreatorPresenter MyPresenter { get; set; }

        void ApplyDataToSelection( CrossfireLinkTreeItem item, CrossfireLinkTreeItem root );
        void RefreshSourceForSelectedItem( CrossfireLinkTreeItem root );
    }
}
