using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Provides a set of static methods for querying objects that implement
    /// <see cref="IEnumerable{T}"/> of <see cref="IBusinessRule"/>.
    /// </summary>
    public static class BusinessRuleEnumerableExtensions
    {
        /// <summary>
        /// Runs the business rules and returns the first rule result that isn't valid.
        /// </summary>
        public static RuleResult Run(this IEnumerable<IBusinessRule> rules)
        {
            // A null or empty rule set is rejected rather than reported as valid.
            if (rules.IsNullOrEmpty())
            {
                throw new ArgumentException(@"Value can't be null or empty", nameof(rules));
            }

            // Select is lazy, so rules run in order and stop at the first invalid result. Rules
            // after it are never evaluated.
            var notValid = rules
                .Select(r => r.IsValid())
                .FirstOrDefault(r => r.IsValid == false);

            // When every rule passes, a fresh valid result with no message is returned.
            if (notValid == null)
            {
                notValid = new RuleResult
                {
                    IsValid = true
                };
            }

            return notValid;
        }
    }
}
