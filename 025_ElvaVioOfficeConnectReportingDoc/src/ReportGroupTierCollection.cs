using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// This class represents an ordered collection of report group tiers.
    /// This collection is a <see cref="DualKeyedCollection{K,SK,I}"/> where the first key is the primary entity and
    /// the second key is the level.
    /// </summary>
    internal class ReportGroupTierCollection :
        DualKeyedCollection<GroupEntity, int, ReportGroupTier>,
        IDeepCloneable<ReportGroupTierCollection>
    {
        /// <summary>
        /// Add is used per tier, so a duplicate group entity or a duplicate level throws and aborts
        /// construction.
        /// </summary>
        public ReportGroupTierCollection(IEnumerable<ReportGroupTier> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var tier in items)
            {
                Add(tier);
            }
        }

        /// <summary>
        /// Determines whether the collection contains the primary entity.
        /// </summary>
        /// <param name="entityIdentity">The primary entity.</param>
        /// <returns><c>true</c> if the item is found in the collection; otherwise <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entityIdentity" /> is null.</exception>
        public bool ContainsPrimaryEntityIdentity(GroupEntity entityIdentity)
        {
            // Dictionary stays null until the collection is large enough to build it; the
            // null-conditional makes that case report not found. With a null key the base
            // dictionary throws.
            return Dictionary?.ContainsKey(entityIdentity) ?? false;
        }

        /// <summary>
        /// Gets the report tier associated with the specified group identifier.
        /// </summary>
        /// <param name="entityIdentity">The primary entity identity.</param>
        /// <returns>
        /// The report tier associated with the specified group identifier; <c>null</c> if not found.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="entityIdentity" /> is null.</exception>
        public ReportGroupTier GetByPrimaryEntityIdentity(GroupEntity entityIdentity)
        {
            ReportGroupTier result = null;
            Dictionary?.TryGetValue(entityIdentity, out result);
            return result;
        }

        /// <summary>
        /// Gets the report tier associated with the specified level.
        /// </summary>
        /// <param name="level">The level of the tier.</param>
        /// <returns>
        /// The report tier associated with the specified group identifier; <c>null</c> if not found.
        /// </returns>
        public ReportGroupTier GetByLevel(int level)
        {
            ReportGroupTier result = null;
            // Looks up by level through the second-key dictionary, with the same null handling as
            // the primary lookup.
            SecondKeyDictionary?.TryGetValue(level, out result);
            return result;
        }

        /// <summary>
        /// Extracts the identity for an item.
        /// </summary>
        /// <param name="item">The item for which to extract the key.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item" /> is null.</exception>
        /// <returns>The key value for the specified item.</returns>
        protected override GroupEntity GetKeyForItem(ReportGroupTier item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The key is read when the tier is added; changing GroupEntity later does not re-key
            // the tier.
            return item.GroupEntity;
        }

        /// <summary>
        /// Extracts the identity for an item.
        /// </summary>
        /// <param name="item">The item for which to extract the key.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item" /> is null.</exception>
        /// <returns>The key value for the specified item.</returns>
        protected override int GetSecondKeyForItem(ReportGroupTier item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.Level;
        }

        public ReportGroupTierCollection DeepClone()
        {
            // Each tier is cloned before it is added, so the new collection shares no tier with
            // the original, and order is kept.
            return new ReportGroupTierCollection(Items.Select(i => i.DeepClone()));
        }
    }
}
