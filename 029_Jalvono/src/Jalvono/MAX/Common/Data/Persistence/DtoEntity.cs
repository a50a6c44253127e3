using System;

namespace Jalvono.MAX.Common.Data.Persistence
{
    /// <summary>
    /// Base of the persisted data objects: each entity carries its record id and can be cloned.
    /// </summary>
    [Serializable]
    public abstract class DtoEntity : ICloneable
    {
        protected DtoEntity()
            : this(Guid.NewGuid())
        {
        }

        protected DtoEntity(Guid id)
        {
            this.RecId = id;
        }

        protected DtoEntity(DtoEntity copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException(nameof(copy));
            }

            this.RecId = copy.RecId;
        }

        /// <summary>
        /// The record id of the entity.
        /// </summary>
        public Guid RecId { get; set; }

        public abstract object Clone();
    }
}
