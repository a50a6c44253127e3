/*
 * Wraps a non-empty text id and compares categories by that id with ordinal, case-sensitive rules;
 * Equals, GetHashCode and both operators agree, so a category works as a dictionary or set key.
 */
using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Names the store that keeps a group of locations apart from the others. Two categories are
    /// equal when their ids are equal.
    /// </summary>
    public sealed class LocationCategory : IEquatable<LocationCategory>
    {
        public LocationCategory(string id)
        {
            // Rejecting null here keeps Id non-null, which GetHashCode needs.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(id));
            }

            this.Id = id;
        }

        public string Id { get; }

        public bool Equals(LocationCategory other)
        {
            // Ordinal, so "Sales" and "sales" are different categories.
            return !(other is null) && string.Equals(this.Id, other.Id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as LocationCategory);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(this.Id);
        }

        public static bool operator ==(LocationCategory left, LocationCategory right)
        {
            // Two nulls are equal; a null left side never calls Equals.
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(LocationCategory left, LocationCategory right)
        {
            return !(left == right);
        }
    }
}
