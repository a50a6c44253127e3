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

    /// <summary>
    /// Upgrade task that makes sure all label suppression locations have cell reference locations on reporting sheets.
    /// </summary>
    [Export(typeof(IDocumentContainerUpgradeTask))]
    internal class CreateLabelSuppressionCellReferencesTask : IDocumentContainerUpgradeTask
    {
        /// <inheritdoc />
        public int AppliesToVersion => 2;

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

            var bookName = workbookClient.FullName;
            // The location map is initialized before suppression locations are created.
            workbookClient.InitializeLocationMap();

            foreach (var sheet in document.Sheets)
            {
                var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                var parts = reportSheetDefinition?.GetParts();

                if (parts.IsNullOrEmpty())
                {
                    continue;
                }

                // Only parts that have suppression locations are rewritten; a part with none keeps
                // its empty list.
                foreach (var part in parts.Where(r => r.Suppressions.SuppressionLocations.Count > 0))
                {
                    // Create locations as relative (no association with any areas)
                    // This is safe as we will delete the locationmap from reporting sheets below if structure protect is off, see also RemoveSuppressionsHiddenSheetTask
                    var newLocations = workbookClient.LocationManager.CreateLocations(part.Suppressions.SuppressionLocations.Select(r => new CreateLocationArguments(CellReferenceLocationHelper.GetCellReferenceLocationInfo(r.LocationInfo, sheet.Id, bookName), Guid.Empty))).Select(r => r.Location);

                    // The old locations are cleared only when replacements exist, so a part never
                    // loses its suppressions without getting new ones.
                    if (newLocations.Any())
                    {
                        part.Suppressions.ClearSuppressionLocations();
                        part.Suppressions.AddSuppressionLocations(newLocations);
                    }
                }
            }

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
