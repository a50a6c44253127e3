/*
 * Maps a group of element identities to one value by converting the identities to an
 * EquatableSet<long> key on both store and lookup. A value is found again only through identities
 * that produce an equal key. Add overwrites a value already under that key, Count is the number of
 * distinct keys, and enumeration yields only the values.
 */
using System.Collections;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    internal class ReportValueCollection<TValue> : IEnumerable<TValue>
    {
        private readonly Dictionary<EquatableSet<long>, TValue> dictionary;
        
        public int Count
        {
            get { return this.dictionary.Count; }
        }

        public ReportValueCollection()
        {
            this.dictionary = new Dictionary<EquatableSet<long>, TValue>();
        }

        public void Add(IEnumerable<ReportElementIdentity> elementIds, TValue item)
        {
            this.dictionary[elementIds.ToEquatableSet()] = item;
        }

        public bool TryGetValue(IEnumerable<ReportElementIdentity> elementIds, out TValue value)
        {
            return this.dictionary.TryGetValue(elementIds.ToEquatableSet(), out value);
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return this.dictionary.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
