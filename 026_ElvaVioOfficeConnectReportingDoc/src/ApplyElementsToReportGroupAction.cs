/*
 * Adds one list of element identities to the element sets of every report part in a report group,
 * and can undo it. Execute first saves a deep clone of each part's content. It then walks the
 * parts, finds or adds the element set for the data instance, and appends every identity. When a
 * set already exists and the prompt response is NoToAll, types shared with the new identities are
 * first taken out of the part's criteria. Execute and Revert both raise a sheet-changed event
 * through the invoker. Revert puts back the saved contents, so Execute must have run first.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ApplyElementsToReportGroupAction : ReversibleAction, IApplyAction
    {
        private readonly IDocumentEventInvoker documentEventInvoker;
        private readonly Document document;
        private readonly Sheet sheet;
        private readonly ReportGroup reportGroup;
        private readonly IEnumerable<ReportElementIdentity> entityIdentities;
        private readonly DataInstance dataInstance;
        private readonly ReplacePromptResponse replaceResponse;

        // The contents of the group's parts as they were before Execute, for Revert.
        private readonly List<(ReportPart part, IReportPartContent content)> originalContents = new List<(ReportPart part, IReportPartContent content)>();

        public IEnumerable<ApplyResultInfo> Result => Enumerable.Empty<ApplyResultInfo>();

        public ApplyElementsToReportGroupAction(
            IDocumentEventInvoker documentEventInvoker,
            Document document,
            Sheet sheet,
            ReportGroup reportGroup,
            IEnumerable<ReportElementIdentity> entityIdentities,
            DataInstance dataInstance,
            ReplacePromptResponse replaceResponse)
        {
            this.documentEventInvoker = Throw.IfNull(documentEventInvoker, nameof(documentEventInvoker));
            this.document = Throw.IfNull(document, nameof(document));
            this.sheet = Throw.IfNull(sheet, nameof(sheet));
            this.reportGroup = Throw.IfNull(reportGroup, nameof(reportGroup));
            this.dataInstance = Throw.IfNull(dataInstance, nameof(dataInstance));
            this.entityIdentities = Throw.IfNullOrEmpty(entityIdentities, nameof(entityIdentities));
            // Not null-checked; the only value this class tests for is NoToAll.
            this.replaceResponse = replaceResponse;
        }

        protected override ActionResult ExecuteInternal()
        {
            // Clearing keeps only the contents from before the latest Execute, so a repeated
            // Execute does not pile up older copies.
            this.originalContents.Clear();
            // A deep clone is kept so that edits made to the live content do not reach the saved
            // copy; a part with null content saves null.
            this.originalContents.AddRange(this.reportGroup.Parts.OfType<ReportPart>().Select(p => (p, p.Content?.DeepClone())));
            this.UpdateGroupElements();

            this.documentEventInvoker.OnSheetChanged(this, new SheetChangedEventArgs(this.sheet, this.document));

            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            foreach (var (part, content) in this.originalContents)
            {
                // Assigns the saved clone back to the part, including null where the part had
                // none.
                part.Content = content;
            }

            this.documentEventInvoker.OnSheetChanged(this, new SheetChangedEventArgs(this.sheet, this.document));

            return ActionResult.Success;
        }

        private void UpdateGroupElements()
        {
            foreach (var part in this.reportGroup.Parts.OfType<ReportPart>())
            {
                var criteria = part.Criteria;
                if (criteria == null)
                {
                    // Parts handled before this one stay changed until Revert restores them from
                    // the copies taken beforehand.
                    throw new System.InvalidOperationException("A report part must have a criteria");
                }

                var elementSet = criteria.GetElementSet(this.dataInstance);
                if (elementSet == null)
                {
                    elementSet = criteria.AddElementSet(this.dataInstance);
                }
                else if (this.replaceResponse == ReplacePromptResponse.NoToAll)
                {
                    // This criteria is built from the new identities only to compare against; the
                    // matching types are then removed from the part's existing criteria.
                    var newCriteria = new ReportCriteria(this.dataInstance, this.entityIdentities);
                    criteria.RemoveTypesInCommonWith(newCriteria);
                }

                // The same identities go into every part's element set, whichever branch above
                // ran.
                foreach (var currentEntity in entityIdentities)
                {
                    elementSet.AddElementIdentity(currentEntity);
                }
            }
        }
    }
}
