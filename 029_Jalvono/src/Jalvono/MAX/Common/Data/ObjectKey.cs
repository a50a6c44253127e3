using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Key of an object a document depends on: its type and id. Keys sort by type, then by id.
    /// </summary>
    [Serializable]
    public class ObjectKey : IComparable<ObjectKey>
    {
        public ObjectType MyObjectType { get; set; }

        public Guid Id { get; set; }

        public int CompareTo(ObjectKey other)
        {
            if (other == null)
            {
                return 1;
            }

            int result = this.MyObjectType.CompareTo(other.MyObjectType);
            return result != 0 ? result : this.Id.CompareTo(other.Id);
        }
    }
}
