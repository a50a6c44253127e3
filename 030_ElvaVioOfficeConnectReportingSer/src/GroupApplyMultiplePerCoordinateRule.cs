/*
 * Fails the apply when more than one item in the input prevents multiple values per coordinate;
 * only PreventMultiplePerCoordinateCount is read.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule to make sure Multiple Per Coordinate is not included in the selection
    /// </summary>
    internal class GroupApplyMultiplePerCoordinateRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public GroupApplyMultiplePerCoordinateRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            bool isValid = true;

            // The limit is strictly above one: a count of 0 or 1 passes, and 2 or more fails.
            if (input.PreventMultiplePerCoordinateCount > 1)
            {
                isValid = false;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyToGroupErrorMultiplePerCoordinate
            };
        }
    }
}
