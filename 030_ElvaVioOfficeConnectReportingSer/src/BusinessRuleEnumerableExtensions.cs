using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public static class BusinessRuleEnumerableExtensions
    {
        /// <summary>
        /// Return first rule result that is not valid or last valid rule
        /// </summary>
        /// <param name="rules">Rule set</param>
        /// <returns>First invalid rule result or last valid</returns>
        public static RuleResult Run(this IEnumerable<IBusinessRule> rules)
        {
            // A null or empty rule set is rejected rather than treated as valid.
            if (rules.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", nameof(rules));
            }

            // Select is lazy, so rules after the first invalid one are never evaluated.
            RuleResult ruleResult = rules
                .Select(r => r.IsValid())
                .FirstOrDefault(r => !r.IsValid) ?? new RuleResult
                {
                    IsValid = true
                };

            return ruleResult;
        }
    }
}
