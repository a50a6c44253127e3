using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Provides management (e.g. filtering, append) operations for element trees.
    /// </summary>
    public partial interface ITreeManager<T>
    {
        /// <summary>
        /// Raised when a property of an item in the tracked tree changes, passing the standard
        /// property change arguments.
        /// </summary>
        event EventHandler<PropertyChangedEventArgs> TreeItemPropertyChanged;

        /// <summary>
        /// Builds a tree from the build info and creation options; the result carries the tree and
        /// its details.
        /// </summary>
        TreeResultInfo<T> GetTree(ElementTreeBuildInfo treeBuildInfo, ElementTreeOptions<T> treeCreationOptions);

        /// <summary>
        /// Adds a tree item to the selected items (for the currently tracked tree).
        /// </summary>
        /// <param name="treeItem">Tree item to add.</param>
        /// <returns>True if the item was added, false otherwise.</returns>
        bool AddSelectedItem(T treeItem);

        /// <summary>
        /// Removes a tree item to the selected items (for the currently tracked tree).
        /// </summary>
        /// <param name="treeItem">Tree item to remove.</param>
        /// <returns>True if the item was removed, false otherwise.</returns>
        bool RemoveSelectedItem(T treeItem);

        /// <summary>
        /// Tells whether the selected items differ from before, so callers can skip work when
        /// nothing changed.
        /// </summary>
        bool HasSelectedItemsChanged();

        /// <summary>
        /// Gets the currently selected Element Tree.
        /// </summary>
        /// <returns>Currently selected Element Tree or empty collection if none is selected.</returns>
        ObservableCollection<TreeItem> GetElementsTree(bool includeParentTypes, bool includeUnknownElements);
    }
}
