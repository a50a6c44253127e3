/*
 * Enables or disables given element identities in the element set that the criteria holds for a
 * data instance. It can first switch off enabled identities whose nodes can no longer be found.
 * Execute clears previousStates, then records each identity's prior state there before changing
 * it, and Revert replays that list backwards. Both steps fetch the element set afresh through
 * GetElementSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class EnableElementsAction : ReversibleAsyncAction
    {
        private const ReportElementFilterOptions EnabledOrDisabled = ReportElementFilterOptions.Disabled | ReportElementFilterOptions.Enabled;

        private readonly IReportElementAccess elementAccess;
        private readonly DataInstance dataInstance;
        private readonly ReportCriteria criteria;
        private readonly IEnumerable<ReportElementIdentity> elements;
        private readonly bool enabled;
        private readonly bool enableUnknownElements;

        // The identities whose enabled state this action changed, with the state each had before.
        private readonly List<(ReportElementIdentity identity, bool wasEnabled)> previousStates = new List<(ReportElementIdentity identity, bool wasEnabled)>();

        /// <summary>
        /// criteria may be null only when disabling, in which case a new ReportCriteria is used.
        /// elements must be non-empty and is kept as given, so it is enumerated at Execute time.
        /// </summary>
        public EnableElementsAction(IReportElementAccess elementAccess, DataInstance dataInstance, ReportCriteria criteria, IEnumerable<ReportElementIdentity> elements, bool enabled, bool enableUnknownElements)
        {
            this.elementAccess = Throw.IfNull(elementAccess, nameof(elementAccess));
            this.dataInstance = Throw.IfNull(dataInstance, nameof(dataInstance));

            this.criteria = criteria;
            if (criteria == null)
            {
                if (enabled)
                {
                    throw new ArgumentNullException(nameof(criteria));
                }

                this.criteria = new ReportCriteria();
            }

            if (elements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elements));
            }

            this.elements = elements;
            this.enabled = enabled;
            this.enableUnknownElements = enableUnknownElements;
        }

        protected override async Task<ActionResult> ExecuteInternalAsync()
        {
            this.previousStates.Clear();
            // The cleanup runs first, so its records precede those of the requested identities and
            // are undone last.
            if (!this.enableUnknownElements)
            {
                await this.DisableUnknownElements().ConfigureAwait(false);
            }

            var elementSet = this.GetElementSet();
            // A missing set throws here, whereas DisableUnknownElements simply skips it.
            if (elementSet == null)
            {
                throw new InvalidOperationException("An element set for the current instance doesn't exist in the specified criteria.");
            }

            foreach (var element in this.elements)
            {
                // Each identity is recorded even if its state does not change. An identity listed
                // twice gets two records, and the backward replay still restores its first state.
                this.previousStates.Add((element, elementSet.IsElementEnabled(element)));
                elementSet.EnableElementIdentity(element, this.enabled);
            }

            return ActionResult.Success;
        }

        private async Task DisableUnknownElements()
        {
            var elementSet = this.GetElementSet();
            var identities = elementSet?.ElementIdentities(EnabledOrDisabled);
            if (!identities.IsNullOrEmpty())
            {
                var nodes = await this.elementAccess.GetNodesAsync(identities).ConfigureAwait(false);
                // An identity is switched off only if it is currently enabled and has no node or a
                // null node. For example, with A enabled and found, B enabled and missing, and C
                // disabled and missing, only B changes, and it is recorded as previously enabled.
                foreach (var identity in identities.Where(i => (!nodes.TryGetResult(i, out var node) || node == null) && elementSet.IsElementEnabled(i)))
                {
                    this.previousStates.Add((identity, true));
                    elementSet.EnableElementIdentity(identity, false);
                }
            }
        }

        protected override Task<ActionResult> RevertInternalAsync()
        {
            // The states are put back last change first, so an identity changed twice ends up as
            // it was before the first change.
            var elementSet = this.GetElementSet();
            for (int i = this.previousStates.Count - 1; i >= 0; i--)
            {
                elementSet.EnableElementIdentity(this.previousStates[i].identity, this.previousStates[i].wasEnabled);
            }

            return Task.FromResult(ActionResult.Success);
        }

        /// <summary>
        /// The set is looked up from the criteria on each call rather than cached.
        /// </summary>
        private ReportElementSet GetElementSet()
        {
            return this.criteria.GetElementSet(this.dataInstance);
        }
    }
}
