using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represents an ordered, keyed collection of ReportGroup objects.
    /// </summary>
    internal class ReportGroupCollection : System.Collections.ObjectModel.KeyedCollection<Guid, ReportGroup>
    {
        // Constructors.

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupCollection"/> class.
        /// </summary>
        public ReportGroupCollection() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupCollection"/> class from a sequence of <see cref="ReportGroup"/> objects.
        /// </summary>
        /// <param name="groups">The sequence of <see cref="ReportGroup"/> objects.</param>
        /// <exception cref="ArgumentNullException"><paramref name="groups"/> is null.</exception>
        public ReportGroupCollection(IEnumerable<ReportGroup> groups) : this()
        {
            // Null is rejected up front; a null group inside the sequence still reaches Add and is
            // keyed by Guid.Empty.
            if (groups == null)
            {
                throw new ArgumentNullException(nameof(groups));
            }

            foreach (var group in groups)
            {
                // Each group goes through Add, so two groups with the same Id throw
                // ArgumentException and abort construction.
                Add(group);
            }
        }

        /// <summary>
        /// Extracts the identity for an item.
        /// </summary>
        /// <param name="item">The item for which to extract the key.</param>
        /// <returns>The key value for the specified item.</returns>
        protected override Guid GetKeyForItem(ReportGroup item)
        {
            // A null item maps to Guid.Empty instead of throwing, so at most one null item can be
            // stored before keys collide.
            return item?.Id ?? Guid.Empty;
        }

        /// <summary>
        /// Gets the report group with the specified identifier.
        /// </summary>
        /// <param name="id">The identifier of the report group to get.</param>
        /// <returns>The group with the specified identifier; <c>null</c> if not found.</returns>
        public ReportGroup Get(Guid id)
        {
            ReportGroup result = null;
            // KeyedCollection builds its lookup dictionary lazily, so Dictionary is null while the
            // collection is empty; the null-conditional makes an empty collection return null.
            Dictionary?.TryGetValue(id, out result);
            return result;
        }
    }
}
