/*
 * Version 1 container upgrade that gives each report part on each sheet a cell reference location.
 * For every sheet that has parts, it first sets the sheet id on the worksheet if that worksheet is
 * not a reporting sheet. It then builds one location request per part from the part's current
 * location, sheet id and book name, and creates them all in one LocationManager call. The new
 * locations are written back to the parts by matching correlation ids, and the result set is
 * empty.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Clients.Interfaces;
    using ElvaVio.Common;
    using DocumentModel;
    using Locations;
    using Locations.Spreadsheet;
    using ReportDefinitionManager;
    using ReportDocument = ElvaVio.OfficeConnect.DocumentModel.Document;

    /// <summary>
    /// Upgrade task that makes sure all reportparts have cell reference locations on reporting sheets.
    /// </summary>
    [Export(typeof(IDocumentContainerUpgradeTask))]
    internal class CreateCellReferenceTask : IDocumentContainerUpgradeTask
    {
        /// <inheritdoc />
        public int AppliesToVersion => 1;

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

            var bookName = workbookClient.FullName;

            // The location map is initialized once for the whole workbook, before any sheet's
            // locations are created below.
            workbookClient.InitializeLocationMap();

            foreach (var sheet in document.Sheets)
            {
                var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                var parts = reportSheetDefinition?.GetParts();

                // A missing sheet definition gives null parts through the null-conditional call,
                // and IsNullOrEmpty skips both the null and the empty case.
                if (parts.IsNullOrEmpty())
                {
                    continue;
                }

                var worksheetClient = workbookClient.GetWorksheetClient(sheet.Name);
                // A worksheet that is not yet a reporting sheet gets the document sheet's id
                // before its locations are created.
                if (!worksheetClient.IsReportingSheet)
                {
                    worksheetClient.SetSheetId(sheet.Id);
                }

                // The parts are materialized because they are enumerated twice, once to build the
                // requests and once in the update loop, and both passes must see the same part
                // objects.
                parts = parts.ToArray();

                // Each part's id is its correlation id, and ToDictionary throws if two results
                // share a correlation id.
                var createLocationResultsById = workbookClient.LocationManager.CreateLocations(parts.Select(r => new CreateLocationArguments(CellReferenceLocationHelper.GetCellReferenceLocationInfo(r.Location.LocationInfo, sheet.Id, bookName), r.Id))).ToDictionary(r => r.CorrelationId);

                foreach (var part in parts)
                {
                    // A part whose id has no created location keeps its existing location.
                    if (createLocationResultsById.TryGetValue(part.Id, out CreateLocationResult result))
                    {
                        part.UpdateLocation(result.Location);
                    }
                }
            }

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
