using ElvaVio.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents a collection of <see cref="ReportElementIdentity"/> instances that may not contain duplicate values.
    /// Once the instances are validated and loaded into the collection it may be locked to prevent additional changes.
    /// </summary>
    public sealed class ReportElementIdentityCollection
        : IEnumerable<ReportElementIdentity>
        , IEnumerable
    {
        /// <summary>
        /// Identity uniqueness is delegated to DistinctCollection; the element type set beside it
        /// is a cache that every mutating method must keep in step with it.
        /// </summary>
        private readonly DistinctCollection<ReportElementIdentity> identities = new DistinctCollection<ReportElementIdentity>();
        /// <summary>
        /// Holds each element type that has at least one identity in the collection, so type checks
        /// avoid scanning all identities.
        /// </summary>
        private readonly HashSet<ReportElementType> elementTypes = new HashSet<ReportElementType>();

        /// <summary>
        /// Gets a value indicating whether this the collection has been locked
        /// and no additional identities can be added or removed.
        /// </summary>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// Gets the element types having identities in the collection.
        /// </summary>
        public IEnumerable<ReportElementType> ElementTypes
        {
            get
            {
                // The live set is returned, so callers see later additions and removals and can
                // cast it back to a mutable set.
                return this.elementTypes;
            }
        }

        /// <summary>
        /// Creates a read-only wrapper around this instance.
        /// </summary>
        /// <returns>Object representing the collection identities.</returns>
        public IReadOnlyCollection<ReportElementIdentity> AsReadOnly()
        {
            // The inner collection itself is returned, not a copy, so it reflects later changes
            // and locking does not stop a caller from casting it back.
            return this.identities;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementIdentityCollection"/> class.
        /// </summary>
        public ReportElementIdentityCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementIdentityCollection"/> class.
        /// </summary>
        /// <param name="identities">Element identities to be copied to the new collection instance.</param>
        public ReportElementIdentityCollection(IEnumerable<ReportElementIdentity> identities)
        {
            // Each identity goes through Add, so a null entry throws part way through and leaves
            // the earlier identities in place.
            this.AddRange(identities);
        }

        /// <summary>
        /// Adds an identity instance to the collection.
        /// </summary>
        /// <param name="identity">Element identity to be added.</param>
        /// <exception cref="ArgumentNullException">If the given parameter is a null reference.</exception>
        /// <exception cref="InvalidOperationException">If the collection has been marked as locked.</exception>
        public void Add(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            // Lock is one way; no method clears IsLocked, so every mutating path must check it
            // before touching either store.
            if (this.IsLocked)
            {
                throw new InvalidOperationException("New identities can't be added after the collection has been locked.");
            }

            // The type is recorded even when the identity was already present; the type set stays
            // correct because adding a type twice is harmless.
            this.identities.Add(identity);
            this.elementTypes.Add(identity.ElementType);
        }

        /// <summary>
        /// Adds a bunch of element identities to the collection.
        /// </summary>
        /// <param name="identities">Element identities to be added.</param>
        /// <exception cref="ArgumentNullException">If the given paramneter is a null reference.</exception>
        /// <exception cref="InvalidOperationException">If the collection has been marked as locked.</exception>
        public void AddRange(IEnumerable<ReportElementIdentity> identities)
        {
            if (identities == null)
            {
                throw new ArgumentNullException("identities");
            }

            // Checked up front so an empty sequence still throws on a locked collection; Add
            // repeats the check for each item.
            if (this.IsLocked)
            {
                throw new InvalidOperationException("New identities can't be added after the collection has been locked.");
            }

            foreach (ReportElementIdentity identity in identities)
            {
                this.Add(identity);
            }
        }

        /// <summary>
        /// Removes all the identities from the collection.
        /// </summary>
        public void Clear()
        {
            // Both stores are cleared together so ElementTypes never reports a type with no
            // identities.
            if (this.IsLocked)
            {
                throw new InvalidOperationException("The collection can't be cleared after it has been locked.");
            }

            this.identities.Clear();
            this.elementTypes.Clear();
        }

        /// <summary>
        /// Removes a single identity instance from the collection.
        /// </summary>
        /// <param name="identity">Element identity to be removed.</param>
        /// <exception cref="ArgumentNullException">If the given paramneter is a null reference.</exception>
        /// <exception cref="InvalidOperationException">If the collection has been marked as locked.</exception>
        public void Remove(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            if (this.IsLocked)
            {
                throw new InvalidOperationException("Identities can't be removed after the collection has been locked.");
            }

            // Removing an identity that is absent is not an error; the type check below then still
            // runs.
            this.identities.Remove(identity);

            // The type is dropped only when no remaining identity shares it, which scans the whole
            // collection on every removal.
            if (!this.identities.Any(id => id.ElementType.Equals(identity.ElementType)))
            {
                this.elementTypes.Remove(identity.ElementType);
            }
        }

        /// <summary>
        /// Removes all identities representing the given element type from the collection.
        /// </summary>
        /// <param name="type">>Element type to be removed.</param>
        /// <exception cref="ArgumentNullException">If the given paramneter is a null reference.</exception>
        /// <exception cref="InvalidOperationException">If the collection has been marked as locked.</exception>
        public void Remove(ReportElementType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (this.IsLocked)
            {
                throw new InvalidOperationException("Identities can't be removed after the collection has been locked.");
            }

            // Removes every identity of the type in one pass, so the type can be dropped without a
            // rescan.
            this.identities.RemoveAll(id => id.ElementType.Equals(type));
            this.elementTypes.Remove(type);
        }

        /// <summary>
        /// Returns a value indicating if the given identity is contained by the collection.
        /// </summary>
        /// <param name="identity">Element identity.</param>
        /// <returns><c>true</c>, if the identity is contained by this collection, otherwise <c>false</c>.</returns>
        public bool Contains(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            return this.identities.Contains(identity);
        }

        /// <summary>
        /// Returns a value indicating if the collection contains the given element type.
        /// </summary>
        /// <param name="type">Element type.</param>
        /// <returns><c>true</c>, if the element type is contained by this collection, otherwise <c>false</c>.</returns>
        public bool Contains(ReportElementType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return this.elementTypes.Contains(type);
        }

        /// <summary>
        /// Returns all element identities of the given type present in the collection.
        /// </summary>
        /// <param name="elementType">Type of the element.</param>
        /// <returns>Collection of element identities.</returns>
        public IEnumerable<ReportElementIdentity> OfType(ReportElementType elementType)
        {
            // A null type matches nothing rather than throwing, unlike the Contains overloads.
            return this.identities.Where(e => e.ElementType.Equals(elementType));
        }

        /// <summary>
        /// Gets the number of elements contained by the collection.
        /// </summary>
        public int Count
        {
            get { return this.identities.Count; }
        }

        /// <summary>
        /// Locks the collection preventing additional changes.
        /// </summary>
        public void Lock()
        {
            // There is no unlock; once locked the instance is read only for its whole lifetime,
            // while reads and enumeration keep working.
            this.IsLocked = true;
        }

        #region IEnumerable implementation

        /// <summary>
        /// Returns an enumerator to iterate over the identities contained by this collection.
        /// </summary>
        /// <returns>Element identity enumerator.</returns>
        public IEnumerator<ReportElementIdentity> GetEnumerator()
        {
            return this.identities.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator to iterate over the identities contained by this collection.
        /// </summary>
        /// <returns>Element identity enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.identities.GetEnumerator();
        }

        #endregion // IEnumerable implementation

        /// <summary>
        /// Returns <c>true</c> if this collection contains exactly the same identities as <paramref name="other"/>,
        /// <c>false</c> otherwise.
        /// </summary>
        public bool SetEquals(ReportElementIdentityCollection other)
        {
            if (other == null)
            {
                return false;
            }

            // Reference equality short-circuits the set comparison, so comparing a collection with
            // itself costs nothing.
            if (this == other)
            {
                return true;
            }
            // The count check rejects collections of different sizes before the more costly set
            // comparison.
            return this.identities.Count == other.identities.Count &&
                this.identities.SetEquals(other.identities);
        }
    }
}
