/*
 * Applies or removes a report label at a set of spreadsheet locations in the workbook that is
 * active when the service is built. The constructor caches that workbook client, its full name and
 * the application settings. Later calls use this cached workbook even if another one becomes
 * active. Apply first checks the locations against an ordered chain of business rules. With no
 * label data it runs a remove action and clears the cells that were removed. Otherwise it runs an
 * add-or-update action. Every CanApply, IsApplyAllowed and Validate overload reduces to the same
 * rule chain and ignores the label data.
 */
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using DocumentModel = ElvaVio.OfficeConnect.DocumentModel.Managers;

    public class ApplyReportLabelService : IApplyReportPartContent<ReportLabel>
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentModel.DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;
        private readonly ApplicationSession applicationSession;
        private readonly string bookName;
        private readonly IApplicationSettings applicationSettings;

        public ApplyReportLabelService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentModel.DocumentManager documentManager,
            ApplicationSession applicationSession)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));

            // The workbook is resolved once here, so the workbook's identity, its name for timing
            // logs and its location manager all refer to this same workbook.
            this.workbookClient = this.applicationClient.GetActiveWorkbookClient();
            this.bookName = this.workbookClient.FullName;
            this.applicationSettings = this.applicationClient.ApplicationSettings;
        }

        public bool Apply(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            // The early returns below leave this timing event without its matching EventCompleted
            // call.
            TimingEventSource.Log.EventStarted(EventType.ApplyLabel, bookName);
            var dataSession = applicationSession.GetDataSession(this.workbookClient.Identity);
            var dataInstance = dataSession.DataInstance;
            // This runs before validation, so the date is resolved even when the apply is
            // rejected. It uses the document's saved report date, or today when there is no
            // definition, and then passes it through the session's calendar manager.
            var reportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, dataSession, applicationClient);

            if (!this.CanApply(locations, dataToApply))
            {
                return false;
            }

            var result = OfficeConnect.Common.ActionResult.Failed;
            // A null label means "remove the label" from the given locations rather than apply
            // one.
            if (dataToApply == null)
            {
                var document = this.documentManager.GetDocument(this.workbookClient);

                if (document == null)
                {
                    return false;
                }

                // The location infos are converted to the workbook's own location objects before
                // removal.
                var action = new RemoveReportLabelAction(this.documentManager, document, workbookClient.LocationManager, workbookClient.LocationManager.GetLocations(locations));
                result = action.Execute();

                // Cell contents are cleared only for the locations the action reports as actually
                // removed.
                if (action.RemovedContentLocations.Any())
                {
                    ClearContentHelper.ClearContent(applicationClient, workbookClient, document, action.RemovedContentLocations, documentManager);
                }
            }
            else
            {
                // The active worksheet is read at call time, not cached like the workbook.
                result = new AddOrUpdateLabelAction(documentManager, workbookClient, workbookClient.GetActiveWorksheetClient(), this.bookName, reportDate, new ReportInstanceInfo(dataInstance), dataToApply, locations, this.applicationSettings).Execute();
            }

            TimingEventSource.Log.EventCompleted(EventType.ApplyLabel, bookName);

            // Any result other than Success, including the initial Failed, is reported as false.
            return result == OfficeConnect.Common.ActionResult.Success;
        }

        public bool CanApply(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            // The label data plays no part in validation; only the locations and workbook state
            // are checked.
            return this.ValidateInternal(locations).IsValid;
        }

        public bool CanApply(IEnumerable<ILocationInfo> locations)
        {
            return this.CanApply(locations, null);
        }

        public bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            return this.CanApply(locations, dataToApply);
        }

        public RuleResult Validate(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            return this.ValidateInternal(locations);
        }

        public RuleResult Validate(IEnumerable<ILocationInfo> locations)
        {
            return this.Validate(locations, null);
        }

        /// <summary>
        /// The array is built eagerly, so every rule is constructed and GetDocument is called even
        /// when an earlier rule will fail. The rules are evaluated in this order.
        /// </summary>
        private IBusinessRule[] RetrieveRules(IEnumerable<ILocationInfo> locations)
        {
            return new IBusinessRule[]
            {
                new LocationSelectionRule(locations),
                new MultipleSheetSelectionRule(workbookClient.CountOfSheetsSelected),
                new LocationTypeValidationRule(locations),
                new RowColumnCellSelectionRule(locations),
                new ApplyCompatibilityRule(
                    this.workbookClient.LocationManager,
                    locations,
                    this.documentManager.GetDocument(this.workbookClient),
                    false)
            };
        }

        /// <summary>
        /// The first failing rule's result, with its message, is returned as is, and the validate
        /// sub-event is then left uncompleted. If every rule passes, the method returns a new valid
        /// result with an empty error message.
        /// </summary>
        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations)
        {
            TimingEventSource.Log.SubEventStarted(EventType.ApplyLabel, EventType.Validate, bookName);
            foreach (var rule in this.RetrieveRules(locations))
            {
                var validationResult = rule.IsValid();

                if (!validationResult.IsValid)
                {
                    return validationResult;
                }
            }
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyLabel, EventType.Validate, bookName);

            return new RuleResult
            {
                IsValid = true,
                ErrorMessage = string.Empty
            };
        }
    }
}
