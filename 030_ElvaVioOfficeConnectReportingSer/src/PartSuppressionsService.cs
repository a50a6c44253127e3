/*
 * Reads and edits part suppressions for the cells selected on one worksheet of one workbook. The
 * constructor captures the workbook's data session and the document manager once, so one instance
 * serves a single workbook and worksheet pair. Before an edit, a fixed list of business rules
 * checks the selection; the edit runs only if every rule passes. Reading suppressions looks up the
 * worksheet's report sheet definition and the part at the last selected location. It falls back to
 * one shared empty PartSuppressions when nothing is found.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class PartSuppressionsService : IPartSuppressionsService
    {
        #region Fields

        /// <summary>
        /// Looked up once in the constructor from the workbook's identity. It supplies the data
        /// instance and calendar used when applying suppressions.
        /// </summary>
        private readonly DataSession dataSession;
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;
        private readonly IWorksheetClient worksheetClient;
        private readonly ILocationManager locationManager;
        private readonly IApplicationSettings applicationSettings;
        /// <summary>
        /// The same static instance is returned to every caller of GetPartSuppressions that finds
        /// no suppressions.
        /// </summary>
        private static readonly PartSuppressions emptyPartSuppression = new PartSuppressions();

        #endregion

        #region Constructor

        public PartSuppressionsService(
            ApplicationSession applicationSession,
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            ILocationManager locationManager,
            IApplicationSettings applicationSettings)
        {
            if (applicationSession == null)
            {
                throw new ArgumentNullException(nameof(applicationSession));
            }
            // The document manager is taken from the session right after the session's null check.
            // Reading it first would throw a NullReferenceException instead of an
            // ArgumentNullException.
            this.documentManager = applicationSession.DocumentManager;

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }
            this.workbookClient = workbookClient;
            // The data session lookup needs workbookClient.Identity, so it must come after the
            // workbookClient null check.
            this.dataSession = applicationSession.GetDataSession(workbookClient.Identity);

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }
            this.worksheetClient = worksheetClient;

            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }
            this.locationManager = locationManager;

            if (applicationSettings == null)
            {
                throw new ArgumentNullException(nameof(applicationSettings));
            }
            this.applicationSettings = applicationSettings;
        }

        #endregion

        #region Public Methods
        public void ApplyToSelectedLocations(PartSuppressions partSuppressions, IEnumerable<ILocationInfo> selectedLocations, bool editSuppressionLocations)
        {
            if (partSuppressions == null)
            {
                throw new ArgumentNullException(nameof(partSuppressions));
            }
            if (selectedLocations == null)
            {
                throw new ArgumentNullException(nameof(selectedLocations));
            }

            // If any rule fails, the method returns without doing anything or signalling the
            // caller.
            if (Validate(selectedLocations))
            {
                var reportInstanceInfo = new ReportInstanceInfo(this.dataSession.DataInstance);
                // The report date is the calendar manager's valid report date for the current
                // local time, not a caller-supplied date.
                var validReportDate = this.dataSession.CalendarManager.GetValidReportDate(DateTime.Now);
                var action = new EditPartSuppressionsAction(workbookClient, worksheetClient, documentManager, reportInstanceInfo, partSuppressions, selectedLocations, validReportDate, locationManager, editSuppressionLocations, this.applicationSettings);
                action.Execute();
            }
        }

        /// <summary>
        /// Gets Part Suppressions for selected location
        /// </summary>
        /// <param name="selectedLocations">Selected Locations</param>
        /// <returns>Part Suppressions</returns>
        public PartSuppressions GetPartSuppressions(IEnumerable<ILocationInfo> selectedLocations)
        {
            // Unlike CanApply, this method requires a non-empty selection and throws otherwise.
            if (selectedLocations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(selectedLocations));
            }

            PartSuppressions partSuppressions = null;
            ReportSheetDefinition reportSheetDefinition = null;

            var documentId = workbookClient.GetDocumentId();
            // A workbook whose document id is Guid.Empty has no document, so the shared empty
            // suppressions are returned.
            if (documentId != Guid.Empty)
            {
                var document = this.documentManager.GetDocument(documentId);
                if (document != null)
                {
                    // The sheet definition is resolved for the worksheet captured in the
                    // constructor, not for any sheet named by the selected locations.
                    reportSheetDefinition = document.GetReportSheetDefinition(worksheetClient);
                }

                if (reportSheetDefinition != null)
                {
                    // Only the last location decides. For example, with three selected cells the
                    // suppressions come from the part containing the third.
                    var locationInfo = selectedLocations.Last();
                    var part = reportSheetDefinition.GetPart(locationManager.GetLocation(locationInfo));
                    if (part != null)
                    {
                        partSuppressions = part.Suppressions;
                    }
                }
            }

            // Any failed lookup along the way (no document, no sheet definition, no part) ends
            // here with the shared empty instance.
            return partSuppressions ?? emptyPartSuppression;
        }

        /// <summary>
        /// This function validates selection against all rules.
        /// </summary>
        /// <param name="selectedLocations">Selected Locations</param>
        /// <returns>true if CanApply</returns>
        public bool CanApply(IEnumerable<ILocationInfo> selectedLocations)
        {
            // This is exactly Validate. It is exposed so callers can enable or disable the apply
            // command with the same rules used before applying.
            return Validate(selectedLocations);
        }

        /// <summary>
        /// Executes all business rules add up valid criteria
        /// </summary>
        /// <param name="selectedLocations">Selected Locations</param>
        /// <returns>true if selection is valid</returns>
        public bool Validate(IEnumerable<ILocationInfo> selectedLocations)
        {
            // Rules are checked in array order and checking stops at the first invalid result. An
            // empty rule array would make every selection valid.
            foreach (var rule in RetrieveRules(selectedLocations))
            {
                var result = rule.IsValid();
                if (!result.IsValid)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Create constraints to validate user selection of cells
        /// </summary>
        /// <param name="selectedLocations">Selected Locations</param>
        /// <returns>Rule list</returns>
        private IBusinessRule[] RetrieveRules(IEnumerable<ILocationInfo> selectedLocations)
        {
            // A new array is built on each call, so all five rules are constructed every time. The
            // document lookup for the compatibility rule also runs each time, even when an earlier
            // rule fails. The sheet count and location manager are read from the workbook at that
            // moment.
            IBusinessRule[] rules =
            {
                new LocationSelectionRule(selectedLocations),
                new MultipleSheetSelectionRule(this.workbookClient.CountOfSheetsSelected),
                new LocationTypeValidationRule(selectedLocations),
                new RowColumnCellSelectionRule(selectedLocations),
                new SelectionPropertyCompatibilityRule(this.workbookClient.LocationManager, selectedLocations, this.documentManager.GetDocument(this.workbookClient))
            };

            return rules;
        }
        #endregion
    }
}
