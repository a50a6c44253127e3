/*
 * Runs a batch of report-part removals and insertions as one reversible step, with all removals
 * before any insertion, and undoes the batch in the opposite order. InterateActions drives each
 * sub-action in turn and stops on failure. On cancellation it rolls back the completed steps
 * through RollbackActions. It also gathers the touched locations per sheet, and after a run with
 * at least one completed step it raises one sheet-changed event per sheet and change type on the
 * document manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using OfficeConnect.Common;
    using OfficeConnect.DocumentModel.Managers;
    using OfficeConnect.DocumentModel;
    using OfficeConnect.Locations;

    /// <summary>
    /// Action that deletes and inserts report parts.
    /// </summary>
    public class InsertDeleteReportPartContentAction : ReversibleAction
    {
        /// <summary>
        /// Holds the removal actions followed by the insertion actions; RollbackActions indexes
        /// into this list, so its order is the execution order.
        /// </summary>
        private readonly List<ReversibleAction> actions;
        private readonly DocumentManager documentManager;
        private readonly Document document;

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertDeleteReportPartContentAction"/> class.
        /// </summary>
        /// <param name="documentManager"><see cref="DocumentManager"/> that the actions should raise events on.</param>
        /// <param name="document">The report document containing the parts.</param>
        /// <param name="insertActions"><see cref="InsertReportPartContentAction"/>s that add content to a report document.</param>
        /// <param name="removeActions"><see cref="RemoveReportPartContentAction"/>s that remove content to a report document.</param>
        public InsertDeleteReportPartContentAction(DocumentManager documentManager, Document document, IEnumerable<InsertReportPartContentAction> insertActions, IEnumerable<RemoveReportPartContentAction> removeActions)

        {
            if (insertActions == null) throw new ArgumentNullException(nameof(insertActions));
            if (removeActions == null) throw new ArgumentNullException(nameof(removeActions));

            // Removals are queued ahead of insertions, so Execute runs every removal before any
            // insertion.
            actions = new List<ReversibleAction>();
            actions.AddRange(removeActions);
            actions.AddRange(insertActions);
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <inheritdoc/>
        protected override ActionResult ExecuteInternal()
        {
            return InterateActions(actions, false);
        }

        /// <inheritdoc/>
        protected override ActionResult RevertInternal()
        {
            // Reverting walks the list backwards, so insertions are undone before removals: with
            // removal R1 and insertion I1 the order is I1, then R1.
            return InterateActions(actions.Reverse<ReversibleAction>(), true);
        }

        /// <summary>
        /// Returns the first failed result unchanged, without undoing earlier steps or raising
        /// events. The event type follows the action kind, not the direction, so a revert still
        /// reports insert locations as Edited and removal locations as Removed.
        /// </summary>
        private ActionResult InterateActions(IEnumerable<ReversibleAction> reversibleActions, bool shouldRevert)
        {
            int count = 0;
            bool hasAtLeastOneSuccess = false;
            var sheetToLocEddited = new Dictionary<Guid, List<Location>>();
            var sheetToLocRemoved = new Dictionary<Guid, List<Location>>();
            foreach (ReversibleAction action in reversibleActions)
            {
                ActionResult result = shouldRevert ? action.Revert() : action.Execute();

                switch (result.EndState)
                {
                    case ActionEndState.Failed:
                        return result;
                    case ActionEndState.Canceled:
                        // On cancel, the steps completed so far are undone by running the opposite
                        // operation; if that rollback succeeds the run ends with the cancellation,
                        // and a rollback failure ends the run with that failure's
                        // message.
                        string rollbackMessage = shouldRevert ? RollbackActions(actions.Count - count, actions.Count, !shouldRevert) : RollbackActions(0, count, !shouldRevert);
                        if (string.IsNullOrEmpty(rollbackMessage))
                        {
                            return result;
                        }

                        return new ActionResult(rollbackMessage);
                }

                count += 1;
                hasAtLeastOneSuccess = true;

                if (action is InsertReportPartContentAction insertReportPartContentAction)
                {
                    if (!sheetToLocEddited.TryGetValue(insertReportPartContentAction.Sheet.Id, out List<Location> locs))
                    {
                        locs = new List<Location>();
                        sheetToLocEddited[insertReportPartContentAction.Sheet.Id] = locs;
                    }

                    locs.Add(insertReportPartContentAction.Location);
                }
                else if (action is RemoveReportPartContentAction removeReportPartContentAction && removeReportPartContentAction.WasPartRemoved)
                {
                    if (!sheetToLocRemoved.TryGetValue(removeReportPartContentAction.Sheet.Id, out List<Location> locs))
                    {
                        locs = new List<Location>();
                        sheetToLocRemoved[removeReportPartContentAction.Sheet.Id] = locs;
                    }

                    locs.Add(removeReportPartContentAction.Location);
                }
            }

            // This is false only when no action ran, as with an empty batch, and then no events
            // are raised. All Edited events are raised before any Removed event.
            if (hasAtLeastOneSuccess)
            {
                foreach (KeyValuePair<Guid, List<Location>> keyValue in sheetToLocEddited)
                {
                    documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(document.GetSheet(keyValue.Key), document, ReportDefinitionChangeType.Edited, keyValue.Value));
                }

                foreach (KeyValuePair<Guid, List<Location>> keyValue in sheetToLocRemoved)
                {
                    documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(document.GetSheet(keyValue.Key), document, ReportDefinitionChangeType.Removed, keyValue.Value));
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Covers the actions from startIndex up to, but not including, endIndex. They are executed
        /// forwards or reverted backwards. Only a Failed result stops the loop and returns its
        /// message, leaving the remaining steps untouched; null means every step finished.
        /// </summary>
        private string RollbackActions(int startIndex, int endIndex, bool shouldRevert)
        {
            for (int index = startIndex; index < endIndex; index++)
            {
                // The backward index runs from endIndex-1 down to startIndex; for start 0 and end
                // 3 it visits 2, 1, 0.
                ActionResult result = shouldRevert ? actions[startIndex + endIndex - index - 1].Revert() : actions[index].Execute();
                if (result.EndState == ActionEndState.Failed)
                {
                    return result.Message;
                }
            }

            return null;
        }
    }
}
