using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// A place in a document, described by its location info. Two locations are equal when they
    /// are of the same kind and their infos are equal.
    /// </summary>
    public abstract class Location : IEquatable<Location>, IComparable<Location>
    {
        /// <summary>
        /// Gets the info that describes where the location is. It changes only through Update.
        /// </summary>
        public ILocationInfo LocationInfo { get; private set; }

        /// <summary>
        /// Gets the rank used to order locations of different kinds; lower sorts first.
        /// </summary>
        public abstract int SortOrder { get; }

        /// <summary>
        /// Tells whether the given location is of the same kind as this one.
        /// </summary>
        public abstract bool IsTypeCompatible(Location location);

        /// <summary>
        /// Compares two locations of the same document.
        /// </summary>
        public abstract int CompareTo(Location other);

        /// <summary>
        /// Points the location at a new place.
        /// </summary>
        public void Update(ILocationInfo locationInfo)
        {
            this.LocationInfo = locationInfo ?? throw new ArgumentNullException(nameof(locationInfo));
        }

        /// <summary>
        /// Creates a location of the same kind that holds the same info.
        /// </summary>
        public Location DeepClone()
        {
            // Location infos are never changed in place, so the clone may share the info.
            return (Location)this.MemberwiseClone();
        }

        public bool Equals(Location other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other.GetType() == this.GetType() && Equals(this.LocationInfo, other.LocationInfo);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Location);
        }

        public override int GetHashCode()
        {
            return this.LocationInfo?.GetHashCode() ?? 0;
        }

        public static bool operator <(Location left, Location right)
        {
            return LocationComparer.Instance.Compare(left, right) < 0;
        }

        public static bool operator >(Location left, Location right)
        {
            return LocationComparer.Instance.Compare(left, right) > 0;
        }
    }
}
