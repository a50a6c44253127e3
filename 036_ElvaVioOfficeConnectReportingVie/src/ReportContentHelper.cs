/*
 * Opens three dialogs for the active workbook: label definitions, label suppressions for the
 * active sheet, and suppression properties for the selected rows, columns or cells. Each method
 * first resolves the active workbook, which is null when none is open. It then finds the document,
 * worksheet or selection it needs and returns silently when any is missing. The selection
 * properties path reads the current suppressions through PartSuppressionsService and shows them.
 * It writes the user's choices back through the same service only when the dialog gives a
 * response.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Opens the label definitions, label suppressions and selection properties of the active
    /// workbook, for the ribbon and for the report content tree of the task pane.
    /// </summary>
    public class ReportContentHelper : IReportContentHelper
    {
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IDataAccessClient dataAccessClient;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;

        public ReportContentHelper(ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient, IDataAccessClient dataAccessClient, ICriteriaAccessFactory criteriaAccessFactory)
        {
            this.applicationSession = Throw.IfNull(applicationSession, nameof(applicationSession));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));
        }

        /// <summary>
        /// Evaluated on each access; HasActiveWorkbook is checked first so that
        /// GetActiveWorkbookClient is only called when a workbook is open.
        /// </summary>
        private IWorkbookClient ActiveWorkbookClient =>
            this.applicationClient.HasActiveWorkbook ? this.applicationClient.GetActiveWorkbookClient() : null;

        private DocumentManager DocumentManager => this.applicationSession.DocumentManager;

        /// <summary>Shows the report label definitions of the active workbook.</summary>
        public void ShowLabelDefinitions()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            // A workbook for which the document manager has no document gets no dialog.
            Document document = workbookClient == null ? null : this.DocumentManager.GetDocument(workbookClient);
            if (document == null)
            {
                return;
            }

            this.applicationClient.GetLabelDefinitionsClient().ShowDialog(document, this.DocumentManager, null, this.applicationClient, this.dataAccessClient, this.criteriaAccessFactory);
        }

        /// <summary>Shows the report label suppressions of the selected row.</summary>
        public void ShowLabelSuppressions()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            IWorksheetClient worksheetClient = workbookClient?.GetActiveWorksheetClient();
            // Null covers both cases: no active workbook, or no active sheet. Past this check
            // workbookClient is therefore not null.
            if (worksheetClient == null)
            {
                return;
            }

            // The data session is looked up by the workbook's identity and passed to the
            // suppression client together with the active sheet.
            DataSession dataSession = this.applicationSession.GetDataSession(workbookClient.Identity);
            this.applicationClient.GetSuppressionLocationClient(workbookClient.Identity)
                .Show(workbookClient, worksheetClient, this.DocumentManager, dataSession, this.applicationClient.ApplicationSettings);
        }

        /// <summary>Shows and applies the suppression properties of the selected rows, columns or cells.</summary>
        public void ShowSelectionProperties()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            // A null result stays null here, and IsNullOrEmpty below treats it like an empty
            // selection.
            List<ILocationInfo> locationInfos = this.applicationClient.LocationProvider.GetSelectedLocations()?.ToList();
            Document document = workbookClient == null ? null : this.DocumentManager.GetDocument(workbookClient);
            if (document == null || locationInfos.IsNullOrEmpty())
            {
                return;
            }

            // The suppressions service works on the active sheet, together with the selected
            // locations read above.
            IWorksheetClient worksheetClient = workbookClient.GetActiveWorksheetClient();
            var service = new Services.PartSuppressionsService(this.applicationSession, workbookClient, worksheetClient, workbookClient.LocationManager, this.applicationClient.ApplicationSettings);
            // When the service finds no suppressions, a new PartSuppressions is used, so the
            // dialog opens with its default values.
            PartSuppressions suppressions = service.GetPartSuppressions(locationInfos) ?? new PartSuppressions();
            // The cell type given to the dialog comes from the first selected location only, even
            // when several are selected.
            SelectionPropertiesDialogResponse response = this.applicationClient.GetSelectionPropertiesClient()
                .ShowDialog(suppressions.SuppressRounding, suppressions.SuppressNull, suppressions.SuppressZero, locationInfos.First().GetCellType());
            // A null response is treated as cancel: the suppressions are not changed or applied.
            if (response != null)
            {
                suppressions.SuppressRounding = response.SuppressRounding;
                suppressions.SuppressNull = response.SuppressNull;
                suppressions.SuppressZero = response.SuppressZero;
                // The three flags from the dialog are copied onto the suppressions read above, so
                // any other settings they carry are applied unchanged.
                service.ApplyToSelectedLocations(suppressions, locationInfos, false);
            }
        }
    }
}
