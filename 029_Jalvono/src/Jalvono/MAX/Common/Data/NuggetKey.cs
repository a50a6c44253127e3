using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Key of a stored object (a nugget): its object type and unique id.
    /// </summary>
    [Serializable]
    public struct NuggetKey : IEquatable<NuggetKey>
    {
        public NuggetKey(ObjectType objectType, Guid id)
        {
            this.MyObjectType = objectType;
            this.Id = id;
        }

        public ObjectType MyObjectType { get; set; }

        public Guid Id { get; set; }

        /// <summary>
        /// Gets an object that represents the Empty key.
        /// </summary>
        public static readonly NuggetKey Empty = new NuggetKey(ObjectType.None, Guid.Empty);

        public bool Equals(NuggetKey other)
        {
            return this.MyObjectType == other.MyObjectType && this.Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is NuggetKey && this.Equals((NuggetKey)obj);
        }

        public override int GetHashCode()
        {
            return ((int)this.MyObjectType * 397) ^ this.Id.GetHashCode();
        }
    }
}
