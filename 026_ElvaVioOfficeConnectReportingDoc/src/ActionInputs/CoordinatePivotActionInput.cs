/*
 * Bundles the collaborators and settings that a coordinate-pivot action needs into one immutable
 * object, validated once at construction. Every dependency is required: each null argument throws,
 * and the sheet name must contain at least one non-whitespace character. All members are get-only,
 * so no value can be swapped after construction.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.ActionInputs
{
    public sealed class CoordinatePivotActionInput
    {
        public Document Document { get; }

        public string SheetName { get; }

        public IWorkbookClient WorkbookClient { get; }

        public IWorksheetClient WorksheetClient { get; }

        public DocumentManager DocumentManager { get; }

        public CoordinatePivotSelectionResult SelectionResult { get; }

        public IApplicationSettings ApplicationSettings { get; }

        public DataSession DataSession { get; }

        public CoordinatePivotActionInput(
            IApplicationSettings applicationSettings,
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            DataSession dataSession,
            DocumentManager documentManager,
            Document document,
            string newSheetName,
            CoordinatePivotSelectionResult coordinatePivotSelectionResult)
        {
            this.ApplicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.WorksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.DataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.DocumentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.Document = document ?? throw new ArgumentException("Unable to get the document from the workbook client", nameof(documentManager));
            this.SelectionResult = coordinatePivotSelectionResult ?? throw new ArgumentNullException(nameof(coordinatePivotSelectionResult));

            // This check runs after all the reference checks, so a null dependency is reported
            // before a bad sheet name. For example, both "" and "   " throw here.
            if (string.IsNullOrWhiteSpace(newSheetName))
            {
                throw new ArgumentException("The name of the sheet cannot be null, empty or contain only white-spaces", nameof(newSheetName));
            }
            // The name is stored as given, without trimming, so " Sales " keeps its spaces.
            this.SheetName = newSheetName;
        }
    }
}
