/*
 * Callback contract a TreeItem uses to report its selection being set or cleared.
 */
namespace ElvaVio.OfficeConnect.ViewModels
{
    public interface ITreeItemContainer
    {
        void SetSelectedItem(TreeItem searchItem);

        void ClearSelectedItem();
    }
}
