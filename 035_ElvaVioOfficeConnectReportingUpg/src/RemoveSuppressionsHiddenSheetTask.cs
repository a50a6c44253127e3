/*
 * Version 4 container upgrade that deletes the workbook's suppression-category location map when
 * the workbook structure is not protected. When the structure is protected, the map stays as it
 * is. Both arguments must be non-null, and the result set is empty.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Clients.Interfaces;
    using Common;
    using DocumentModel;
    using Locations.Spreadsheet;
    using ReportDefinitionManager;

    /// <summary>
    /// Upgrade task to remove suppression location map from reporting sheets when structure protection is off.
    /// </summary>
    [Export(typeof(IDocumentContainerUpgradeTask))]
    internal class RemoveSuppressionsHiddenSheetTask : IDocumentContainerUpgradeTask
    {
        /// <inheritdoc />
        public int AppliesToVersion => 4;

        /// <inheritdoc />
        public IEnumerable<UpgradeResult> Update(IWorkbookClient workbookClient, OfficeConnect.DocumentModel.Document document)
        {
            if (workbookClient is null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document is null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (!workbookClient.IsStructureProtected)
            {
                // Only the suppression category is passed, so location maps in other categories
                // are not touched by this call.
                workbookClient.DeleteLocationMap(LocationInfo.SuppressionCategory);
            }

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
