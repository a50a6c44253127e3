/*
 * Allows at most one prevent-multiple-per-coordinate item when applying to a group.
 */
using System;

using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class GroupApplyMultiplePerCoordinateRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public GroupApplyMultiplePerCoordinateRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            var valid = true;

            // Counts of 0 or 1 pass and 2 or more fail; the count is used as the input gives it
            // and is not recomputed here.
            if (input.PreventMultiplePerCoordinateCount > 1)
            {
                valid = false;
            }

            return new RuleResult
            {
                IsValid = valid,
                ErrorMessage = valid ? null : Strings.ApplyToGroupErrorMultiplePerCoordinate
            };
        }
    }
}
