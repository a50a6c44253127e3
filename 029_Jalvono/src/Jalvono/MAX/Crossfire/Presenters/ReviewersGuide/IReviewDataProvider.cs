using System.Collections.Generic;
using System.Reflection;

using ElvaVio.OfficeConnect.Reporting.Clients;

using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Crossfire.Presenters.Base.Interfaces;

namespace Jalvono.MAX.Crossfire.Presenters.ReviewersGuide {
    /// <summary>
    /// Manage reviewers guide display
    /// </summary>
    [Obfuscation( Exclude = true )]
    public interface IReviewDataProvider : IBaseProvider {
        /// <summary>
        /// Gets the explorer items.
        /// </summary>
        /// <param name="filterPackage">The filter package.</param>
        /// <param name="comparerSheet">The comparer sheet.</param>
        /// <param name="comparerNoteBlock">The comparer note block.</param>
        /// <returns></returns>
        IEnumerable<IExplorerItem> GetExplorerItems(
            DocumentContainerIdentity documentContainerId,
            FilterParameterPackage filterPackage,
            IComparer<IExplorerItem> comparerSheet,
            IComparer<IExplorerItem> comparerNoteBlock );

        /// <summary>
        /// Gets the explorer items.
        /// </summary>
        /// <param name="filterPackage">The filter package.</param>
        /// <param name="comparerSheet">The comparer sheet.</param>
        /// <param name="comparerNoteBlock">The comparer note block.</param>
        /// <param name="rebuildData">Whether to rebuild the data.</param>
        /// <returns></returns>
        IEnumerable<IExplorerItem> GetExplorerItems(
            DocumentContainerIdentity documentContainerId,
            FilterParameterPackage filterPackage,
            IComparer<IExplorerItem> comparerSheet,
            IComparer<IExplorerItem> comparerNoteBlock,
            bool rebuildData );

        /// <summary>
        /// Gets the sheet names.
        /// </summary>
        IEnumerable<string> GetSheetNames();
    }
}
