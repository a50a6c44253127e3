/*
 * Adds a report group to the sheet behind the active worksheet, and undoes this by restoring a
 * snapshot. Execute finds the document and sheet through the workbook client and fails on a
 * protected worksheet. It then snapshots the document and sheet report definitions and creates the
 * group through the sheet definition. Next it attaches each report part to the enabled element at
 * the same position, and raises a sheet-changed event. Revert passes the snapshot back to the
 * document manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class CreateReportGroupAction : ReversibleAction
    {
        private IWorkbookClient WorkbookClient { get; }
        private readonly DocumentManager documentManager;
        private readonly DataInstance dataInstance;
        private readonly IEnumerable<ReportElementIdentity> enabledElements;
        private readonly IEnumerable<ReportElementIdentity> disabledElements;
        private readonly EntityIdentity parentEntity;
        private readonly IEnumerable<ReportPart> reportParts;

        /// <summary>
        /// A single Success result is created for each action and returned by every successful
        /// Execute.
        /// </summary>
        private readonly ActionResult actionResult = new ActionResult(ActionEndState.Success);

        // The report definitions of the document (which records the group) and of the sheet as
        // they were before Execute, for Revert.
        private ReportDefinitionSnapshot snapshot;

        public CreateReportGroupAction(
            IWorkbookClient workbookClient, 
            DocumentManager documentManager, 
            DataInstance dataInstance, 
            EntityIdentity parentEntity, 
            IEnumerable<ReportElementIdentity> enabledElements, 
            IEnumerable<ReportElementIdentity> disabledElements,
            IEnumerable<ReportPart> reportParts
            )
        {
	        this.WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.parentEntity = parentEntity ?? throw new ArgumentNullException(nameof(parentEntity));
            this.enabledElements = enabledElements ?? throw new ArgumentNullException(nameof(enabledElements));
            this.disabledElements = disabledElements ?? throw new ArgumentNullException(nameof(disabledElements));
            this.reportParts = reportParts ?? throw new ArgumentNullException(nameof(reportParts));
        }

        protected override ActionResult ExecuteInternal()
        {
            // The document comes from the workbook's id and the sheet from the active worksheet's
            // sheet id, so the group is placed on the sheet that is active when Execute runs.
            Document document = this.documentManager.GetDocument(this.WorkbookClient.GetDocumentId());
            IWorksheetClient activeWorksheetClient = this.WorkbookClient.GetActiveWorksheetClient();
            // A protected worksheet ends Execute with Failed before any definition is read or
            // changed.
            if (activeWorksheetClient.IsProtected)
            {
                return ActionResult.Failed;
            }
            Sheet sheet = document.GetSheet(activeWorksheetClient.GetSheetId());

            ReportDocumentDefinition ReportDocumentDef = document.GetDefinition<ReportDocumentDefinition>();
            ReportSheetDefinition ReportSheetDef = sheet.GetDefinition<ReportSheetDefinition>();
            // The snapshot is taken before AddGroup, so Revert brings the document and sheet
            // definitions back to their state from before the group was added.
            this.snapshot = ReportDefinitionSnapshot.OfDocument(document, new[] { sheet });

            // create the group, but don't insert the parts (because we don't have cell addresses to set for the parts, so there will be NullReferenceExceptions everywhere)
            var group = ReportSheetDef.AddGroup(ReportDocumentDef, sheet, dataInstance, parentEntity, enabledElements, disabledElements);

            // need to add parts manually
            var zipped = Enumerable.Zip(this.enabledElements, this.reportParts, (a, b) => (a, b));
            // Zip pairs enabled elements with parts by position and stops at the end of the
            // shorter list. With three enabled elements and two parts, only the first two elements
            // get a part, while AddGroup still received all three.
            foreach (var tup in zipped)
            {
                // Each part is keyed by a set that holds only its own enabled element.
                var reportPartIdentity = new PrimaryElementSet(new[] { tup.a });
                group.AddPart(reportPartIdentity, tup.b);
            }

            // this stupidly-named method needs to be called explicitly to attach to the new report group
            this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.Add));

            return this.actionResult;
        }

        protected override ActionResult RevertInternal()
        {
            // Restore puts back the definitions that Execute captured before creating the group.
            this.snapshot.Restore(this.documentManager, this);
            return ActionResult.Success;
        }
    }
}
