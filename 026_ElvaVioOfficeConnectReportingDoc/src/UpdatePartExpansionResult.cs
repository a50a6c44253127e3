/*
 * Holds the outcome of a part-expansion update: the action and, when expanding, the new expansion
 * info and the count of new descendants. RetainHierarchy can be set after construction.
 */
using System;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    internal class UpdatePartExpansionResult
    {
        public UpdatePartExpansionAction Action { get; }

        public PartExpansionInfo UpdatedExpansionInfo { get; }

        public int NewDescendantsCount { get; }

        public bool RetainHierarchy { get; set; }

        public UpdatePartExpansionResult(UpdatePartExpansionAction action)
        {
            Action = action;
        }

        /// <summary>
        /// This constructor always gives an Expand result and rejects null expansion info.
        /// </summary>
        public UpdatePartExpansionResult(PartExpansionInfo updatedExpansionInfo, int newDescendantsCount)
            : this(UpdatePartExpansionAction.Expand)
        {
            UpdatedExpansionInfo = updatedExpansionInfo ?? throw new ArgumentNullException(nameof(updatedExpansionInfo));
            NewDescendantsCount = newDescendantsCount;
        }
    }
}
