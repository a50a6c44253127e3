/*
 * View that receives link tree items one at a time.
 */
namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking {
    public interface IUCCrossfireLinksView {
        void AddToTree( CrossfireLinkTreeItem treeItem );
    }
}
