/*
 * Pastes content into a reporting document after first removing the given report groups.
 * ExecuteInternal runs a RemoveReportGroupsAction only when the document definition has groups,
 * then runs the paste action built by the factory. Each step runs only if the previous one
 * succeeded, and Status becomes Completed only when the paste succeeds. The constructor accepts
 * only documents that carry a ReportDocumentDefinition.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class PasteElementWithGroupAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly InsertRemoveReportPartContentActionFactory actionFactory;
        private readonly IEnumerable<ReportGroupInfo> groupInfos;
        private readonly ReportDocumentDefinition documentDefinition;

        public PasteElementWithGroupAction(InsertRemoveReportPartContentActionFactory actionFactory, IEnumerable<ReportGroupInfo> groupInfos,
            DocumentManager documentManager, Document document)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.actionFactory = actionFactory ?? throw new ArgumentNullException(nameof(actionFactory));
            this.groupInfos = groupInfos ?? throw new ArgumentNullException(nameof(groupInfos));
            // Fails at construction rather than at execution when the document is not a reporting
            // document.
            this.documentDefinition = document.GetDefinition<ReportDocumentDefinition>() ??
                                        throw new InvalidOperationException("document must be a reporting document.");
        }

        protected override ActionResult ExecuteInternal()
        {
            // Starts as success so that, when the document has no groups, the paste goes ahead
            // directly.
            ActionResult result = ActionResult.Success;
            // Remove the group to paste into. Will prevent weird UXy bugs/issues with trying to paste a slice into a group
            // if we remove it first. If the paste fails the PasteRangeContentAction can revert the group remove.
            if (documentDefinition.HasGroups)
            {
                RemoveReportGroupsAction removeGroups = new RemoveReportGroupsAction(documentManager, document, groupInfos);
                result = removeGroups.Execute();
            }

            if (result == ActionResult.Success)
            {
                // The paste action is built only at execution time and only if group removal
                // succeeded.
                IAction pasteAction = actionFactory.CreateAction();
                result = pasteAction.Execute();
                if (result == ActionResult.Success)
                {
                    // A failed paste leaves Status unchanged; nothing in this method restores the
                    // removed groups.
                    Status = ReversibleActionStatus.Completed;
                }
            }

            return result;
        }
        protected override ActionResult RevertInternal()
        {
            throw new NotImplementedException();
        }
    }
}
