/*
 * Groups element types of which at least one must appear in criteria or in an identity collection,
 * with the error message to report otherwise; only the message is taken from setInfo. Types are
 * added internally and duplicates collapse in the hash set. HasMatch returns true at the first
 * type found, so an empty set never matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    public class RequiredElementTypeSet
    {
        private readonly HashSet<ReportElementType> types = new HashSet<ReportElementType>();

        internal RequiredElementTypeSet(RequiredElementTypeSetInfo setInfo)
        {
            this.ErrorMessage = setInfo.ErrorMessage;
        }

        public IEnumerable<ReportElementType> Types => this.types;

        public string ErrorMessage { get; }

        internal void AddType(ReportElementType type)
        {
            this.types.Add(type);
        }

        public bool HasMatch(ReportElementCriteria criteria)
        {
            if (criteria == null) throw new ArgumentNullException("criteria");
            return this.types.Any(t => criteria.ContainsType(t));
        }

        public bool HasMatch(ReportElementIdentityCollection identities)
        {
            if (identities == null) throw new ArgumentNullException("identities");
            return this.types.Any(t => identities.Contains(t));
        }
    }
}
