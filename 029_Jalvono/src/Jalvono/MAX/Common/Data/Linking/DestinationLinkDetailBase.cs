namespace Jalvono.MAX.Common.Data.Linking
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// This is the base class for all destination link detail base.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DestinationWordLinkDetail))]
    public abstract class DestinationLinkDetailBase : ICloneable
    {
        /// <summary>
        /// The id of the link.
        /// </summary>
        public Guid MyId = Guid.NewGuid();

        /// <summary>
        /// The Id of the source link.
        /// </summary>
        public Guid MySourceLinkId = Guid.Empty;

        /// <summary>
        /// The global status for the source/destination link.
        /// </summary>
        public string MyStatus = string.Empty;

        /// <summary>
        /// This indicates whether the destination object should use destination or source formatting when
        /// updating.
        /// </summary>
        public bool UseDestinationFormating;

        /// <summary>
        /// This indicates that last time the block was updated.
        /// </summary>
        public DateTime DateLastUpdate;

        /// <summary>
        /// This checks the equality of the object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>Returns true if they are equal.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as DestinationLinkDetailBase;
            if (other == null)
            {
                return false;
            }

            if (!this.MyId.Equals(other.MyId))
            {
                return false;
            }

            if (!this.MySourceLinkId.Equals(other.MySourceLinkId))
            {
                return false;
            }

            if (UseDestinationFormating != other.UseDestinationFormating)
            {
                return false;
            }

            // DateTime equality compares ticks only, so the same instant stored as local and as
            // UTC time can compare unequal.
            if (!this.DateLastUpdate.Equals(other.DateLastUpdate))
            {
                return false;
            }

            if (this.MyStatus != other.MyStatus)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Since this is not immutable, it just uses the base implementation.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Object cloning implementation.
        /// </summary>
        /// <returns>Returns the cloned object.</returns>
        public object Clone()
        {
            // Only used when called directly on the base type; callers going through ICloneable on
            // the subclass get the copy constructor instead.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// This determines if the link detail base contains the provide name.
        /// </summary>
        /// <param name="name">Name to look for.</param>
        /// <returns>True if found.</returns>
        public abstract bool Found(string name);
    }

    /// <summary>
    /// This is the destination link detail for a word block.
    /// </summary>
    [Serializable]
    public class DestinationWordLinkDetail : DestinationLinkDetailBase, ICloneable
    {
        /// <summary>
        /// The block id of the block.
        /// </summary>
        public string MyBlockId;

        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationWordLinkDetail"/> class.
        /// </summary>
        public DestinationWordLinkDetail() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationWordLinkDetail"/> class.
        /// </summary>
        /// <param name="copy">The copy.</param>
        public DestinationWordLinkDetail(DestinationWordLinkDetail copy)
        {
            this.MyId = copy.MyId;
            this.MySourceLinkId = copy.MySourceLinkId;
            this.MyBlockId = copy.MyBlockId;
            this.UseDestinationFormating = copy.UseDestinationFormating;
            this.DateLastUpdate = copy.DateLastUpdate;
            this.MyStatus = copy.MyStatus;
        }

        /// <summary>
        /// This checks the equality of the object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>Returns true if they are equal.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as DestinationWordLinkDetail;
            if (other == null)
            {
                return false;
            }

            // A null block id matches only another null block id.
            if (!string.Equals(this.MyBlockId, other.MyBlockId))
            {
                return false;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Since this is not immutable, it just uses the base implementation.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Object cloning implementation.
        /// </summary>
        /// <returns>Returns the cloned object.</returns>
        object ICloneable.Clone()
        {
            // Utilities.CloneList presumably reaches this through ICloneable, so cloned lists get
            // field-by-field copies.
            return new DestinationWordLinkDetail(this);
        }

        /// <summary>
        /// This checks the name to determine if the block id is a match.
        /// </summary>
        /// <param name="name">Name to look for.</param>
        /// <returns>True if block id is equal to name.</returns>
        public override bool Found(string name)
        {
            // Ordinal and case-sensitive; Guid-based callers pass the default lowercase ToString
            // form.
            return string.Equals(this.MyBlockId, name);
        }
    }
}
