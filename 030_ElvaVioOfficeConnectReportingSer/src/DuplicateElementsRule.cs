/*
 * Business rule that fails when the same element identity appears more than once, using
 * ReportElementIdentity's own equality.
 */
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class DuplicateElementsRule : IBusinessRule
    {
        private readonly IEnumerable<ReportElementIdentity> elements;

        public DuplicateElementsRule(IEnumerable<ReportElementIdentity> elements)
        {
            this.elements = elements;
        }

        public RuleResult IsValid()
        {
            string errorMessage = string.Empty;
            var elementsSet = new HashSet<ReportElementIdentity>();
            foreach (ReportElementIdentity element in elements)
            {
                // HashSet.Add returns false on a repeat, so [A, B, A] fails at the third item and
                // stops. An empty sequence passes.
                if (!elementsSet.Add(element))
                {
                    errorMessage = Strings.CreateGroupsDuplicateElementsError;
                    break;
                }
            }

            return new RuleResult { IsValid = errorMessage.IsNullOrEmpty(), ErrorMessage = errorMessage };
        }
    }
}
