/*
 * Keys each TypeElementSet by its ElementType, so the set for a report element type can be looked
 * up. KeyedCollection throws if a second set has an equal type, and the optional comparer decides
 * which types count as equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    internal class TypeElementSetCollection : KeyedCollection<ReportElementType, TypeElementSet>
    {
        public TypeElementSetCollection()
        {
        }

        public TypeElementSetCollection(IEqualityComparer<ReportElementType> comparer)
            : base(comparer)
        {
        }

        public bool TryGetItem(ReportElementType key, out TypeElementSet item)
        {
            // An empty collection answers false at once.
            if (this.Count == 0)
            {
                item = null;
                return false;
            }

            // Dictionary stays null until KeyedCollection builds its lookup table. Without it, the
            // items are scanned in order with the same comparer.
            if (this.Dictionary != null)
            {
                return this.Dictionary.TryGetValue(key, out item);
            }
            else
            {
                item = this.Items.FirstOrDefault(i => this.Comparer.Equals(key, this.GetKeyForItem(i)));
                return item != null;
            }
        }

        protected override ReportElementType GetKeyForItem(TypeElementSet item)
        {
            // A null set has no key, so adding one throws here.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            return item.ElementType;
        }
    }
}
