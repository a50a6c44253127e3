/*
 * Clears a sheet's report design by running two removal actions as one reversible step. Groups are
 * removed first, then parts, and Revert undoes them in the opposite order.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using System;
    using System.Threading.Tasks;

    using ElvaVio.OfficeConnect.Common;

    public class ClearDesignElementsAction : ReversibleAsyncAction
    {
        private readonly RemoveReportPartsAction removeReportPartsAction;
        private readonly RemoveReportGroupsAction removeReportGroupAction;

        public ClearDesignElementsAction(
            RemoveReportPartsAction removeReportPartsAction,
            RemoveReportGroupsAction removeReportGroupAction)
        {
            if (removeReportPartsAction == null)
            {
                throw new ArgumentNullException("removeReportPartsAction");
            }

            if (removeReportGroupAction == null)
            {
                throw new ArgumentNullException("removeReportGroupAction");
            }

            this.removeReportPartsAction = removeReportPartsAction;
            this.removeReportGroupAction = removeReportGroupAction;
        }

        protected override async Task<ActionResult> ExecuteInternalAsync()
        {
            // The group removal runs synchronously before the part removal is awaited. Their
            // results are not checked, so Execute reports Success once both have run.
            this.removeReportGroupAction.Execute();
            await this.removeReportPartsAction.ExecuteAsync().ConfigureAwait(false);
            return ActionResult.Success;
        }

        protected override async Task<ActionResult> RevertInternalAsync()
        {
            // Undone in the opposite order: the parts come back before the groups that refer to
            // them.
            var result = await this.removeReportPartsAction.RevertAsync().ConfigureAwait(false);
            // A failed part revert is returned at once, and the group removal stays in effect.
            if (result != ActionResult.Success)
            {
                return result;
            }

            return this.removeReportGroupAction.Revert();
        }
    }
}
