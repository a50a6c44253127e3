/*
 * A read-only set of report element identities that compares by membership instead of by order or
 * reference. The constructor copies the input into a private hash set, and membership tests,
 * equality, cloning and enumeration all read from that set. Enumeration order follows the hash
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;


namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public sealed class PrimaryElementSet : IEquatable<PrimaryElementSet>, IEnumerable<ReportElementIdentity>, IDeepCloneable<PrimaryElementSet>
    {
        #region Constructor

        public PrimaryElementSet(IEnumerable<ReportElementIdentity> elements)
        {
            if (elements == null) { throw new ArgumentNullException("elements"); }

            // Copying into a new hash set removes duplicates and detaches the set from the
            // caller's sequence. For example, input [a, b, a] leaves two elements, and later
            // changes to the source do not reach this set.
            this.elements = new HashSet<ReportElementIdentity>(elements);
        }

        #endregion


        #region Public methods

        public bool Contains(ReportElementIdentity element)
        {
            return elements.Contains(element);
        }


        #region IDeepCloneable<PrimaryElementSet> methods

        public PrimaryElementSet DeepClone()
        {
            // Going through the constructor gives the clone its own hash set holding the same
            // identities.
            return new PrimaryElementSet(elements);
        }

        #endregion IDeepCloneable<PrimaryElementSet> methods


        #region IEquatable<PrimaryElementSet> methods

        public bool Equals(PrimaryElementSet other)
        {
            // Equals(object) also ends here with false for any object that is not a
            // PrimaryElementSet.
            if (other == null) { return false; }

            // SetEquals ignores order, so {a, b} equals {b, a}.
            return other.elements.SetEquals(elements);
        }

        #endregion IEquatable<PrimaryElementSet> methods


        #region IEnumerable<ReportElementIdentity> methods

        public IEnumerator<ReportElementIdentity> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        #endregion IEnumerable<ReportElementIdentity> methods


        #region Object methods

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PrimaryElementSet);
        }

        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(elements);
        }

        #endregion Object methods

        #endregion Public methods


        #region Private methods

        #region IEnumerable methods

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion IEnumerable methods

        #endregion Private methods


        #region Data members

        private readonly HashSet<ReportElementIdentity> elements;

        #endregion Data members
    }
}
