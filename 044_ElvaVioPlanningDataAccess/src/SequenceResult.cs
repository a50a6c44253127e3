using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Represents a calculated sequence for an entity.
    /// </summary>
    public struct SequenceItem : IEquatable<SequenceItem>
    {
        /// <summary>
        /// Gets the type of the entity model this sequence item represents.
        /// </summary>
        public ModelElementType EntityType { get; }

        /// <summary>
        /// Gets the ID of this entity.
        /// </summary>
        public string EntityId { get; }

        /// <summary>
        /// Gets the sequence number integer.
        /// </summary>
        public int Sequence { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceItem" /> struct.
        /// </summary>
        /// <param name="entityType">The entity type of this sequence item.</param>
        /// <param name="entityId">The entity id of this sequence item.</param>
        /// <param name="sequence">The sequence number integer.</param>
        public SequenceItem(ModelElementType entityType, string entityId, int sequence)
        {
            // Properties are get-only, so an item cannot change after construction.
            // default(SequenceItem) has a null EntityId.
            EntityType = entityType;
            EntityId = entityId;
            Sequence = sequence;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// Returns <c>true</c> if the current object is equal to the other parameter; otherwise, 
        /// returns <c>false</c>.
        /// </returns>
        public bool Equals(SequenceItem other) => EntityType == other.EntityType && EntityId == other.EntityId && Sequence == other.Sequence;

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">An object to compare to this instance.</param>
        /// <returns>
        /// Returns <c>true</c> if the <paramref name="obj"/> parameter is distinctly a
        /// <see cref="SequenceItem"/> and equal to this instance; otherwise,
        /// returns <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => obj is SequenceItem && this.Equals((SequenceItem)obj);

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode() => GeneralUtility.CombineHashCodes(EntityType, EntityId, Sequence);

        /// <summary>
        /// Indicates whether two <see cref="SequenceItem" /> objects are equal.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>Returns <c>true</c> if the two objects are equal, <c>false</c> otherwise.
        /// </returns>
        public static bool operator ==(SequenceItem left, SequenceItem right)
        {
            // Equality compares all three members. EntityId uses ordinal, case-sensitive
            // comparison, so "A1" and "a1" differ. GetHashCode combines the same three members,
            // keeping hashing consistent with equality.
            return left.Equals(right);
        }

        /// <summary>
        /// Indicates whether two <see cref="SequenceItem" /> objects are not equal.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>Returns <c>true</c> if the two objects are not equal, <c>false</c> otherwise.
        /// </returns>
        public static bool operator !=(SequenceItem left, SequenceItem right)
        {
            // Always the negation of ==.
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// Represents the result of a Sequences request.
    /// </summary>
    public sealed class SequenceResult
    {
        /// <summary>
        /// Gets the list of <see cref="SequenceItem" /> objects containing information about the ordering and calculation of sequence numbers.
        /// </summary>
        public IEnumerable<SequenceItem> SequenceItems { get; }

        /// <summary>
        /// Gets the UTC time of the last time the set of sequences was updated in the source.
        /// </summary>
        public DateTime LastUpdated { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceResult"/> class.
        /// </summary>
        /// <param name="sequenceItems">The list of <see cref="SequenceItem" /> objects containing information about the ordering and calculation of sequence numbers.</param>
        /// <param name="lastUpdated">The UTC Time when the set of sequences was last updated.</param>
        public SequenceResult(IEnumerable<SequenceItem> sequenceItems, DateTime lastUpdated)
        {
            // An empty sequence is allowed; only null is rejected. The enumerable is stored as
            // given, so a deferred query is evaluated again on each enumeration.
            this.SequenceItems = sequenceItems ?? throw new ArgumentNullException(nameof(sequenceItems));
            // Stored without checking its Kind. The client source passes DateTime.UtcNow.
            this.LastUpdated = lastUpdated;
        }
    }
}
