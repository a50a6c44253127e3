/*
 * Runs an optional report-group removal followed by a report element replacement on one sheet as a
 * single composite step. The constructor only validates and stores its inputs. ExecuteInternal
 * builds a RemoveReportGroupsAction when a group is given, then a ReplaceReportElementsAction over
 * the same workbook, sheet, parts and identities. It wraps them in a CompositeAction and returns
 * that action's result. The action cannot be reverted.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ReplaceReportElementsRemoveGroupAction : ReversibleAction
    {
        /// <summary>
        /// Set on each execution to the composite built there; it is the only non-readonly field
        /// because it is created in ExecuteInternal rather than in the constructor.
        /// </summary>
        private CompositeAction internalAction;
        private readonly string workbookName;
        private readonly DocumentManager documentManager;
        private readonly DataInstance dataInstance;
        private readonly Document document;
        private readonly Sheet sheet;
        private readonly IEnumerable<ReportPart> reportParts;
        private readonly IEnumerable<ReportElementIdentity> existingEntities;
        private readonly IEnumerable<ReportElementIdentity> newEntities;
        /// <summary>
        /// May be null: the constructor accepts it unchecked, and a null value means only the
        /// replacement runs.
        /// </summary>
        private readonly ReportGroupInfo reportGroupToRemove;
        private readonly ILocationManager locationManager;

        /// <param name="sheet">The <see cref="Sheet" /> we are operating on. This is the sheet to become dirty.</param>
        /// <param name="reportParts">
        /// An initial collection of <see cref="ReportPart" /> objects. These will
        /// potentially contain <see cref="ReportElementIdentity" /> elements from <paramref name="existingEntities" /> which
        /// they will Replace with the corresponding <paramref name="newEntities" /> elements.
        /// </param>
        public ReplaceReportElementsRemoveGroupAction(
            string workbookName,
            DataInstance dataInstance,
            DocumentManager documentManager,
            Document document,
            Sheet sheet,
            IEnumerable<ReportPart> reportParts,
            IEnumerable<ReportElementIdentity> existingEntities,
            IEnumerable<ReportElementIdentity> newEntities,
            ReportGroupInfo reportGroupToRemove,
            ILocationManager locationManager)
        {
            if (string.IsNullOrWhiteSpace(workbookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(workbookName));
            }

            this.workbookName = workbookName;
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));

            // These checks mirror those of ReplaceReportElementsAction, which runs the same checks
            // again when it is built during execution. Here empty collections throw
            // ArgumentException rather than the inner action's ArgumentNullException.
            if (reportParts.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(reportParts));
            }
            this.reportParts = reportParts;

            if (existingEntities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(existingEntities));
            }
            this.existingEntities = existingEntities;

            if (newEntities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(newEntities));
            }
            this.newEntities = newEntities;
            this.reportGroupToRemove = reportGroupToRemove;
        }

        protected override ActionResult ExecuteInternal()
        {
            var actions = new List<ReversibleAction>();

            // The group removal is added to the list first, so the CompositeAction runs it before
            // the replacement.
            if (this.reportGroupToRemove != null)
            {
                var removeReportGroupsAction = new RemoveReportGroupsAction(this.documentManager, this.document, new[] { this.reportGroupToRemove });
                actions.Add(removeReportGroupsAction);
            }

            // The inner replacement is created here rather than in the constructor, so its report
            // part locations are derived only at execution time.
            var replaceReportEntitiesAction = new ReplaceReportElementsAction(
                                                this.workbookName,
                                                this.documentManager,
                                                this.document,
                                                this.sheet,
                                                this.reportParts,
                                                this.dataInstance,
                                                this.existingEntities,
                                                this.newEntities,
                                                this.locationManager);
            actions.Add(replaceReportEntitiesAction);

            this.internalAction = new CompositeAction(actions);
            // The result is whatever the CompositeAction reports for the combined run.
            return this.internalAction.Execute();
        }

        protected override ActionResult RevertInternal()
        {
            // Reverting is not supported even though the inner actions are kept in internalAction;
            // calling it always throws.
            throw new NotSupportedException();
        }
    }
}
