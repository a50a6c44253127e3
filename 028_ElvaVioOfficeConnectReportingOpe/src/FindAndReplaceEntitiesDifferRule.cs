using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Checks that identities to find are differ from the identities to replace with
    /// </summary>
    internal class FindAndReplaceEntitiesDifferRule : IBusinessRule
    {
        private readonly IEnumerable<EntityIdentity> findIdentities;
        private readonly IEnumerable<EntityIdentity> replaceIdentities;

        /// <summary>
        /// Initialize FindAndReplaceEntitiesDifferRule
        /// </summary>
        /// <param name="findIdentities">Find Identities</param>
        /// <param name="replaceIdentities">Replace Identities</param>
        public FindAndReplaceEntitiesDifferRule(IEnumerable<EntityIdentity> findIdentities, IEnumerable<EntityIdentity> replaceIdentities)
        {
            this.findIdentities = findIdentities ?? throw new ArgumentNullException(nameof(findIdentities));
            // A null replace set is accepted here and makes the rule pass, because of the
            // emptiness check below.
            this.replaceIdentities = replaceIdentities;
        }

        /// <summary>
        /// Validate whether the provided identities to find are diffirents to provided identities to replace
        /// </summary>
        /// <returns>Returns RuleResult</returns>
        public RuleResult IsValid()
        {
            bool isValid = true;

            if (replaceIdentities.IsNullOrEmpty() is false)
            {
                var findIds = new HashSet<EntityIdentity>(findIdentities);

                // SetEquals ignores order and duplicates, so {A, B} against {B, A, A} counts as
                // the same and fails. A partial overlap passes.
                if (findIds.SetEquals(replaceIdentities))
                {
                    isValid = false;
                }
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? (string)null : Strings.FindReplaceSameSelection
            };
        }
    }
}
