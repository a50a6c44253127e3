/*
 * Applies one set of null, rounding and zero suppression flags to the report part at each given
 * location on the reporting sheet, and can also apply its suppression locations. Execute first
 * looks up the workbook's document, and creates it only when the lookup finds none. It then
 * snapshots the sheet's definition before editing any part. At the end it raises a sheet-changed
 * event for an existing document or a document-changed event for a new one. Revert restores that
 * snapshot, which only Execute assigns, so Revert relies on Execute having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class EditPartSuppressionsAction : ReversibleAction
    {
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly ReportInstanceInfo instanceInfo;
        private readonly PartSuppressions partSuppressions;
        private readonly bool editSuppressionLocations;
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly DateTime reportDate;
        private readonly ILocationManager locationManager;
        private readonly IWorksheetClient worksheetClient;
        private readonly IApplicationSettings applicationSettings;

        // The sheet's report definition as it was before Execute, for Revert.
        private ReportDefinitionSnapshot snapshot;

        /// <summary>
        /// Every reference argument is checked and a null one throws ArgumentNullException.
        /// reportDate, instanceInfo and applicationSettings are used only when the document has to
        /// be created.
        /// </summary>
        public EditPartSuppressionsAction(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager, ReportInstanceInfo instanceInfo, PartSuppressions partSuppressions,
            IEnumerable<ILocationInfo> locations, DateTime reportDate, ILocationManager locationManager, bool editSuppressionLocations, IApplicationSettings applicationSettings)
        {
            this.Status = ReversibleActionStatus.NotExecuted;
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.instanceInfo = instanceInfo ?? throw new ArgumentNullException(nameof(instanceInfo));
            this.partSuppressions = partSuppressions ?? throw new ArgumentNullException(nameof(partSuppressions));
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.reportDate = reportDate;
            this.editSuppressionLocations = editSuppressionLocations;
        }

        protected override ActionResult ExecuteInternal()
        {
            // The out flag records whether the document already existed, and it picks which change
            // event is raised at the end.
            var document = this.GetOrCreateDocument(out bool documentAlreadyCreated);
            var reportSheet = document.GetOrCreateReportingSheet(this.worksheetClient, this.documentManager);
            // The snapshot is taken before the loop, so no part edits or new parts made below are
            // part of it.
            this.snapshot = ReportDefinitionSnapshot.OfSheets(document, reportSheet);

            //iterate over Locations and repeat for each: get adjusted location for current sheet, identifying the ReportPart, and then setting the suppressions!
            foreach (var relatedLocation in this.locationManager.GetLocations(this.locations.Select(l => LocationHelper.GetLocationInfo(this.workbookClient.FullName, reportSheet.Id, l)), true))
            {
                // Each input location is first re-qualified with this workbook's full name and the
                // reporting sheet's id, then resolved through the location manager. A null part
                // throws InvalidOperationException, and any parts already edited in earlier
                // iterations stay changed.
                var part = reportSheet.GetOrCreateReportPart(relatedLocation) ?? throw new InvalidOperationException("Couldn't retrieve part for location.");
                // The three flags are copied on every pass, whatever editSuppressionLocations
                // says.
                part.Suppressions.SuppressNull = this.partSuppressions.SuppressNull;
                part.Suppressions.SuppressRounding = this.partSuppressions.SuppressRounding;
                part.Suppressions.SuppressZero = this.partSuppressions.SuppressZero;

                // The part's suppression locations are cleared before the given ones are added.
                // The part ends up with exactly the given locations rather than a merge of old and
                // new.
                if (this.editSuppressionLocations)
                {
                    part.Suppressions.ClearSuppressionLocations();
                    part.Suppressions.AddSuppressionLocations(this.partSuppressions.SuppressionLocations);
                }
            }

            // An existing document gets a sheet-level event, and a freshly created one gets a
            // document-level ReportDefinitionEdited event.
            if (documentAlreadyCreated)
            {
                this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(reportSheet, document));
            }
            else
            {
                this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, DocumentChangeType.ReportDefinitionEdited));
            }

            // This method sets Executed only after every part has been edited and the event has
            // been raised.
            this.Status = ReversibleActionStatus.Executed;
            return new ActionResult(ActionEndState.Success);
        }

        protected override ActionResult RevertInternal()
        {
            // Puts back the definition captured in ExecuteInternal and always reports success.
            this.snapshot.Restore(this.documentManager, this);
            return ActionResult.Success;
        }

        /// <summary>
        /// The document id comes from the workbook client. The flag is true only when the manager
        /// already holds that document. Otherwise a reporting document is built from the report
        /// date, instance info and settings, and a null result throws InvalidOperationException.
        /// </summary>
        private Document GetOrCreateDocument(out bool documentAlreadyCreated)
        {
            var document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            documentAlreadyCreated = document != null;

            if (!documentAlreadyCreated)
            {
                document = this.documentManager.GetOrCreateReportingDocument(this.workbookClient, this.reportDate, this.instanceInfo, this.applicationSettings) ?? throw new InvalidOperationException("Unable to get or create the Document");
            }

            return document;
        }
    }
}
