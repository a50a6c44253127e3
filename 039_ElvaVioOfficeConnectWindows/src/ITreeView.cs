/*
 * Operations of a tree control over nodes of type T: expanding or collapsing below a node,
 * selecting or clearing descendants, children or the whole tree, and checks for allowed actions
 * and children.
 */
namespace ElvaVio.OfficeConnect.Windows
{
    public interface ITreeView<in T>
    {
        void ExpandAllNodes(T topNode, bool trackExpandedNodes);

        void CollapseAllNodes(T topNode, bool trackExpandedNodes);

        void SelectAllDescendants(T currentNode);

        void ClearAllDescendants(T currentNode);

        void SelectImmediateChildren(T currentNode);

        void ClearImmediateChildren(T currentNode);

        void SelectAllNodes();

        void ClearAllNodes();

        bool AreActionsAllowed(T currentNode);

        bool ContainsChildren(T currentNode);
    }
}
