using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Verifies the elements are not duplicates in a create group operation.
    /// </summary>
    /// <seealso cref="IBusinessRule" />
    public class DuplicateElementsRule : IBusinessRule
    {
        /// <summary>
        /// Kept as given and enumerated lazily on each IsValid call. A null sequence is not
        /// rejected here and would throw at validation.
        /// </summary>
        private readonly IEnumerable<ReportElementIdentity> elements;

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateElementsRule"/> class.
        /// </summary>
        /// <param name="elements">Elements in the report group.</param>
        public DuplicateElementsRule(IEnumerable<ReportElementIdentity> elements)
        {
            this.elements = elements;
        }

        /// <summary>
        /// Validates the rule.
        /// </summary>
        /// <returns>
        /// The result of the rule validation.
        /// </returns>
        public RuleResult IsValid()
        {
            var errorMessage = string.Empty;
            // Duplicates are found by ReportElementIdentity equality; HashSet.Add returns false on
            // the second occurrence. For A, B, A the check fails at the third item.
            var identifies = new HashSet<ReportElementIdentity>();

            foreach (var element in this.elements)
            {
                if (!identifies.Add(element))
                {
                    errorMessage = Strings.CreateGroupsDuplicateElementsError;
                    // The scan stops at the first duplicate, since one is enough to fail the rule.
                    break;
                }
            }

            // Validity comes from the message, so an empty or null sequence passes.
            return new RuleResult()
            {
                IsValid = errorMessage.IsNullOrEmpty(),
                ErrorMessage = errorMessage,
            };
        }
    }
}
