/*
 * Version 0 container upgrade that copies each document sheet's id onto the workbook worksheet
 * with the same name. The worksheet is looked up by name for each sheet in the document. Sheets
 * with no worksheet are skipped, and the result set is empty.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Clients.Interfaces;
    using ReportDefinitionManager;
    using ReportDocument = ElvaVio.OfficeConnect.DocumentModel.Document;

    /// <summary>
    /// Upgrade task that sets the sheetkey on external workbook clients.
    /// </summary>
    [Export(typeof(IDocumentContainerUpgradeTask))]
    internal class SetReportingSheetKey : IDocumentContainerUpgradeTask
    {
        /// <inheritdoc />
        public int AppliesToVersion => 0;

        /// <inheritdoc />
        public IEnumerable<UpgradeResult> Update(IWorkbookClient workbookClient, ReportDocument document)
        {
            if (workbookClient is null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document is null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Matching is by sheet name. A document sheet whose name gives a null worksheet client
            // is skipped without error.
            foreach (var sheet in document.Sheets)
            {
                var worksheetClient = workbookClient.GetWorksheetClient(sheet.Name);

                if (worksheetClient != null)
                {
                    // The id is set on every worksheet that is found, whether or not it is already
                    // a reporting sheet.
                    worksheetClient.SetSheetId(sheet.Id);
                }
            }

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
