using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;

#pragma warning disable 1998

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class AddOrUpdateLabelAction : ReversibleAsyncAction
    {
        private readonly IWorkbookClientAsync workbookClient;
        private readonly DocumentManager documentManager;
        private readonly DateTime reportDate;
        private readonly ReportInstanceInfo instanceInfo;
        private readonly ReportLabel label;
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly IApplicationSettings applicationSettings;
        private readonly IWorksheetClientAsync worksheetClient;

        /// <summary>
        /// Workbook name used to build each location's info; the constructor rejects null or empty.
        /// </summary>
        private readonly string bookName;

        // The sheet's report definition as it was before Execute, for Revert.
        private ReportDefinitionSnapshot snapshot;

        public AddOrUpdateLabelAction(DocumentManager documentManager, IWorkbookClientAsync workbookClient,
            IWorksheetClientAsync worksheetClient, string bookName, DateTime reportDate, ReportInstanceInfo instanceInfo, ReportLabel label,
            IEnumerable<ILocationInfo> locations,
            IApplicationSettings applicationSettings)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.reportDate = reportDate;
            this.instanceInfo = instanceInfo ?? throw new ArgumentNullException(nameof(instanceInfo));
            // Stored without a null check and handed unchanged to every part updated in Execute.
            this.label = label;
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.applicationSettings =
                applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.bookName = Throw.IfNullOrEmpty(bookName, nameof(bookName));
            this.worksheetClient = Throw.IfNull(worksheetClient, nameof(worksheetClient));
        }

        protected override async Task<ActionResult> ExecuteInternalAsync()
        {
            var document =
                await documentManager.GetOrCreateReportingDocumentAsync(workbookClient, reportDate, instanceInfo, applicationSettings)
                    .ConfigureAwait(false);
            var sheet = await document.GetOrCreateReportingSheetAsync(worksheetClient, documentManager).ConfigureAwait(false);

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // Taken before any part is touched, so Revert goes back to the state before the label
            // was applied.
            this.snapshot = ReportDefinitionSnapshot.OfSheets(document, sheet);

            // Every input location is re-based onto this book and sheet (a SheetInfo built from
            // the sheet's Id and Name, with 0 passed as given) and all of them are resolved in one
            // call.
            var tLocations =
                await workbookClient.LocationManagerAsync.GetLocationsAsync(locations.Select(l =>
                        LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheet.Id, 0, sheet.Name), l)), true)
                    .ConfigureAwait(false);
            // Only resolved locations go into the event; if none resolve, the event still fires
            // with an empty list.
            var locationsAdded = new List<Location>();
            foreach (var location in tLocations)
            {
                sheetDefinition.UpdateOrCreatePart(location, label);
                locationsAdded.Add(location);
            }

            documentManager.OnSheetChanged(this,
                new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.Add, locationsAdded));

            return new ActionResult(ActionEndState.Success);
        }

        protected override async Task<ActionResult> RevertInternalAsync()
        {
            // Uses the snapshot set by Execute, so Revert expects Execute to have run.
            this.snapshot.Restore(documentManager, this);
            return ActionResult.Success;
        }
    }
}
