/*
 * Groups a mix of synchronous and asynchronous reversible actions into one asynchronous action.
 * Each child is dispatched by its runtime type: ReversibleAsyncAction children are awaited, and
 * the rest run synchronously. The child sequence is kept as passed and enumerated again for each
 * Execute and Revert. Revert relies on each child's own Status to tell which ones completed.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// Runs child actions in order, stopping at the first that does not succeed, and reverts only
    /// the children that completed, last first.
    /// </summary>
    public class CompositeAction : ReversibleAsyncAction
    {
        /// <summary>
        /// Not copied, so a lazily built sequence is evaluated at construction, on each Execute and
        /// again on Revert.
        /// </summary>
        private readonly IEnumerable<ReversibleAction> actions;

        public CompositeAction(IEnumerable<ReversibleAction> actions)
        {
            if (actions == null)
            {
                throw new ArgumentNullException("actions");
            }

            // Null children are rejected here, so neither loop has to check for them.
            if (actions.Any(c => c == null))
            {
                throw new ArgumentException("One of the actions is null.", "actions");
            }

            this.actions = actions;
        }

        protected override async Task<ActionResult> ExecuteInternalAsync()
        {
            foreach (ReversibleAction action in this.actions)
            {
                ActionResult result;
                ReversibleAsyncAction asyncAction = action as ReversibleAsyncAction;
                if (asyncAction != null)
                {
                    result = await asyncAction.ExecuteAsync().ConfigureAwait(false);
                }
                else
                {
                    result = action.Execute();
                }

                // The failing child's result is returned as is. Children already run stay applied
                // until Revert.
                if (result.EndState != ActionEndState.Success)
                {
                    return result;
                }
            }

            // An empty sequence also yields Success.
            return ActionResult.Success;
        }

        protected override async Task<ActionResult> RevertInternalAsync()
        {
            // Reverts in the reverse order of execution, so each action finds the state it left.
            foreach (ReversibleAction action in this.actions.Reverse())
            {
                if (action.Status == ReversibleActionStatus.Complete)
                {
                    ActionResult result;
                    ReversibleAsyncAction asyncAction = action as ReversibleAsyncAction;
                    if (asyncAction != null)
                    {
                        result = await asyncAction.RevertAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        result = action.Revert();
                    }

                    // A failed revert stops the loop, leaving earlier completed actions still
                    // applied.
                    if (result.EndState != ActionEndState.Success)
                    {
                        return result;
                    }
                }
            }

            return ActionResult.Success;
        }
    }
}
