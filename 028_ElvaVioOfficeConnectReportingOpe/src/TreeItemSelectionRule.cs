using System;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Checks the mix of tree items chosen for an apply against the counts in the input.
    /// </summary>
    internal class TreeItemSelectionRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public TreeItemSelectionRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            var valid = true;

            // With one location, two or more prevent-multiple elements fail even without any
            // allow-multiple element.
            var hasOneLocation = input.TotalLocationCount == 1;

            /*
             * The selection must contain at least one tree item and must not contain any tree placeholder
             * Cannot have both AllowMultiple and PreventMultiple elements with the following exception
             * When the selection has only one location a combination of one AllowMultiple and one PreventMultiples is allowed
             */
            if (input.TotalCount == 0
                || input.NonSelectableItemCount > 0
                || ((input.AllowMultiplePerCoordinateCount > 0 && input.PreventMultiplePerCoordinateCount > 0
                        && !(hasOneLocation && input.AllowMultiplePerCoordinateCount == 1 && input.PreventMultiplePerCoordinateCount == 1))
                    || (hasOneLocation && input.PreventMultiplePerCoordinateCount > 1)))
            {
                valid = false;
            }

            return new RuleResult
                {
                    IsValid = valid,
                    ErrorMessage = valid ? null : Strings.ApplyInvalidTreeItemSelection
                };
        }
    }
}
