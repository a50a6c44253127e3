using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Header of a stored object (a nugget): its name, type, location, key and change history.
    /// </summary>
    [Serializable]
    public class NuggetInfo : LibraryObjectHeader, ICloneable
    {
        public NuggetInfo()
        {
        }

        public NuggetInfo(string name)
        {
            this.ObjectName = name;
        }

        public NuggetInfo(NuggetKey key)
        {
            this.MyObjectType = key.MyObjectType;
            this.ObjectUniqueKey = key.Id.ToString();
        }

        public NuggetInfo(NuggetInfo copy)
            : base(copy)
        {
            this.DateCreated = copy.DateCreated;
            this.DateModified = copy.DateModified;
            this.ModifiedByUsername = copy.ModifiedByUsername;
            this.ModifiedBy = copy.ModifiedBy;
        }

        /// <summary>
        /// The name of the object.
        /// </summary>
        public string Name => this.ObjectName;

        /// <summary>
        /// The user who last changed the object.
        /// </summary>
        public UserKey ModifiedBy
        {
            get
            {
                return this.modifiedBy;
            }

            set
            {
                this.modifiedBy = value;
                this.ModifiedByUsername = value?.UserName;
            }
        }

        public object Clone()
        {
            return new NuggetInfo(this);
        }

        private UserKey modifiedBy;
    }
}
