using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.ViewModels;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Adds and removes are measured against the selection the manager started with.
    /// </summary>
    public interface ITreeManager<T>
    {
        /// <summary>
        /// True while AddedItems or RemovedItems contains anything.
        /// </summary>
        bool HasSelectedItemsChanged();

        IEnumerable<ReportElementIdentity> AddedItems { get; }

        IEnumerable<ReportElementIdentity> RemovedItems { get; }

        bool AddSelectedItem(T treeItem);

        bool RemoveSelectedItem(T treeItem);

        TreeResultInfo<T> GetTree(ElementTreeBuildInfo treeBuildInfo, ElementTreeOptions<T> treeCreationOptions);
    }
}
