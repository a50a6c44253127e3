/*
 * Edits the report groups of a document: it checks whether groups can be edited, removes groups
 * with or without first asking the user, and enables or disables group elements. Each edit is
 * wrapped in a document action whose Execute result decides whether follow-up work runs. The
 * element edit also logs timing start and end events for the workbook, and refreshes the location
 * caches before the action runs and clears them afterwards. The DocumentManager passed to the
 * constructor is the one the base class exposes, and it is used to resolve documents and build
 * actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;


namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ManageReportGroupsService : ReportGroupsService, IManageReportGroupsService
    {
        /// <summary>
        /// The document manager is handed to the base class, which exposes it as DocumentManager
        /// for the methods below.
        /// </summary>
        public ManageReportGroupsService(DocumentManager documentManager)
            : base(documentManager)
        {
        }

        /// <summary>
        /// Determines, based on general rules, whether the user might be able to add/edit/delete groups.
        /// </summary>
        public bool CanEditGroups(IWorkbookClient workbookClient)
        {
            // The answer comes only from the base class's WorkbookHasGroups check. Nothing here
            // looks at the user or at individual groups.
            return WorkbookHasGroups(workbookClient);
        }


        /// <summary>
        /// Removes groups from the document (including groups that aren't on locations locally).
        /// </summary>
        public bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (reportGroupInfos == null)
            {
                throw new ArgumentNullException(nameof(reportGroupInfos));
            }

            // If removing groups, exclude any that are not applied to a worksheet.
            reportGroupInfos = reportGroupInfos.Where(x => x.HasReportGroup);

            // The Where filter is lazy, so the groups are filtered only when the action enumerates
            // them. Groups whose HasReportGroup is false never reach the action.
            var removeGroupsAction = new RemoveReportGroupsAction(DocumentManager, document, reportGroupInfos);

            // True only when the action reports Success. Any other ActionResult gives false.
            return removeGroupsAction.Execute() == ActionResult.Success;
        }

        /// <summary>
        /// Asks the user to confirm that they want to remove groups and then removes the selected groups.
        /// </summary>
        public bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos, IDialogClient dialogClient)
        {
            if (reportGroupInfos == null)
            {
                throw new ArgumentNullException(nameof(reportGroupInfos));
            }
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (dialogClient == null)
            {
                throw new ArgumentNullException(nameof(dialogClient));
            }
            // Null was rejected above, so this only catches an empty selection. In that case it
            // returns false without showing the dialog.
            if (reportGroupInfos.IsNullOrEmpty())
            {
                return false;
            }

            // Removal happens only when the user picks OK. Cancel returns false and leaves the
            // document untouched.
            if (dialogClient.GetOkCancelInput(ElvaVio.OfficeConnect.Reporting.Common.Strings.RemoveSelectedGroupsMessage))
            {
                // The two-argument overload repeats the null checks and drops groups that are not
                // applied to a worksheet before removing.
                return RemoveGroups(document, reportGroupInfos);
            }

            return false;
        }

        /// <summary>
        /// Enables/Disables Tab/Table/Matrix Elements for the selected Report Group.
        /// </summary>
        public EditReportGroupResult EnableDisableGroupElements(EnableDisableGroupElementsInput enableDisableInput, ReportGroupInfo reportGroupInfo, IEnumerable<ReportElementIdentity> elementsToEnable, IEnumerable<ReportElementIdentity> elementsToDisable)
        {
            if (enableDisableInput == null)
            {
                throw new ArgumentNullException(nameof(enableDisableInput));
            }
            if (reportGroupInfo == null)
            {
                throw new ArgumentNullException(nameof(reportGroupInfo));
            }

            var workbookClient = enableDisableInput.WorkbookClient;
            // The document is resolved from the workbook's document id. If no document is found,
            // nothing is executed or timed.
            var document = DocumentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                // Both location lists are empty and the last flag is false.
                return new EditReportGroupResult(Enumerable.Empty<ElvaVio.OfficeConnect.Locations.Location>(), Enumerable.Empty<ElvaVio.OfficeConnect.Locations.Location>(), false);
            }
            var fullName = workbookClient.FullName;
            EditReportGroupElementsAction editReportGroupElementsAction;
            var dataSession = enableDisableInput.DataSession;
            try
            {
                // The timing event is closed in the outer finally, so it completes even if
                // building or running the action throws.
                TimingEventSource.Log.EventStarted(EventType.EditReportGroup, fullName);
                editReportGroupElementsAction = new EditReportGroupElementsAction(
                    document,
                    enableDisableInput.SpreadsheetApplicationClient,
                    workbookClient,
                    dataSession.DataInstance,
                    new ReportElementResultProvider(dataSession),
                    reportGroupInfo,
                    elementsToEnable,
                    elementsToDisable);
                // The caches are refreshed for this workbook before the action runs. The inner
                // finally clears them whether Execute succeeds, fails or throws.
                var locationCaches = enableDisableInput.UpdateLocationService.UpdateAndGetLocationCaches(fullName, true);
                try
                {
                    if (editReportGroupElementsAction.Execute() == ActionResult.Success)
                    {
                        // Added locations and updated sheets are processed only after a successful
                        // Execute. Sheet updates are reported only when at least one sheet
                        // changed.
                        HandleAddedLocations(dataSession, workbookClient, document, editReportGroupElementsAction.Results);
                        if (!editReportGroupElementsAction.UpdatedSheets.IsNullOrEmpty())
                        {
                            HandleUpdatedSheets(document, editReportGroupElementsAction.UpdatedSheets, ReportGroupChangeType.AddRemoveElements);
                        }
                    }
                }
                finally
                {
                    locationCaches.Clear();
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.EditReportGroup, fullName);
            }

            // The result comes from the action's state even when Execute did not succeed. If an
            // exception is thrown, no result is returned.
            return new EditReportGroupResult(editReportGroupElementsAction.LocationsAdded, editReportGroupElementsAction.LocationsRemoved, editReportGroupElementsAction.SheetsNotUpdatedDueToLimitations);
        }
    }
}
