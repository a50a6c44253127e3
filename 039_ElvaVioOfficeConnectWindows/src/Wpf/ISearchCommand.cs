/*
 * Decides whether a tree item matches a search.
 */
namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using ElvaVio.OfficeConnect.ViewModels;

    public interface ISearchCommand
    {
        bool Match(TreeItem item);
    }
}
