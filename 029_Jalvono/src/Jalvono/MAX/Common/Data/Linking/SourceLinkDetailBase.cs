namespace Jalvono.MAX.Common.Data.Linking
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// This is the base class for all source link detail base.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SourceExcelLinkDetail))]
    public abstract class SourceLinkDetailBase : ICloneable
    {
        /// <summary>
        /// The id of the link.
        /// </summary>
        public Guid MyId = System.Guid.NewGuid();

        /// <summary>
        /// This checks the equality of the object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>Returns true if they are equal.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as SourceLinkDetailBase;
            if (other == null)
            {
                return false;
            }

            if (!(this.MyId.Equals(other.MyId)))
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
        /// Creates a shallow copy of the link detail.
        /// </summary>
        /// <returns>The cloned object.</returns>
        public object Clone()
        {
            // Shallow copy: reference fields are shared with the original.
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
    /// This structure contains source link detail for an excel workbook.
    /// </summary>
    [Serializable]
    public class SourceExcelLinkDetail : SourceLinkDetailBase, ICloneable
    {
        /// <summary>
        /// The sheet name for the source.
        /// </summary>
        public string MySheetName;

        /// <summary>
        /// The range name for the source.
        /// </summary>
        public string MyRangeName;

        /// <summary>
        /// This indicates the address of the range.
        /// </summary>
        public ElvaVio.OfficeConnect.Common.CellAddress MyTopLeftAddress;

        /// <summary>
        /// This indicates the address of the range.
        /// </summary>
        public ElvaVio.OfficeConnect.Common.CellAddress MyBottomRightAddress;

        /// <summary>
        /// Takes part in Equals and in the copy constructor.
        /// </summary>
        public bool IsLocked;

        /// <summary>
        /// Gets a value indicating whether this instance is link of a pasete table.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is link of a pasete table; otherwise, <c>false</c>.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsTableLink
        {
            get
            {
                // A range whose corners differ counts as a table; a single cell counts as a
                // narrative. This relies on CellAddress.Equals comparing values.
                return MyTopLeftAddress.Equals(this.MyBottomRightAddress) == false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceExcelLinkDetail"/> class.
        /// </summary>
        public SourceExcelLinkDetail() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceExcelLinkDetail"/> class.
        /// </summary>
        /// <param name="copy">The copy.</param>
        public SourceExcelLinkDetail(SourceExcelLinkDetail copy)
        {
            this.MyId = copy.MyId;
            this.MyRangeName = copy.MyRangeName;
            this.MySheetName = copy.MySheetName;
            this.MyTopLeftAddress = copy.MyTopLeftAddress;
            this.MyBottomRightAddress = copy.MyBottomRightAddress;
            this.IsLocked = copy.IsLocked;
        }

        /// <summary>
        /// This checks the equality of the object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>Returns true if they are equal.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as SourceExcelLinkDetail;
            if (other == null)
            {
                return false;
            }

            // A null range name throws here instead of returning false.
            if (!this.MyRangeName.Equals(other.MyRangeName))
            {
                return false;
            }

            if (!String.Equals(this.MySheetName, other.MySheetName))
            {
                return false;
            }

            if (!this.MyTopLeftAddress.Equals(other.MyTopLeftAddress))
            {
                return false;
            }

            if (!this.MyBottomRightAddress.Equals(other.MyBottomRightAddress))
            {
                return false;
            }

            if (!this.IsLocked.Equals(other.IsLocked))
            {
                return false;
            }
            // Also requires matching ids, so two identical ranges with different ids are unequal.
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
            // Explicit interface implementation: calling through ICloneable copies through the
            // constructor, while the public Clone on the base still does MemberwiseClone.
            return new SourceExcelLinkDetail(this);
        }

        /// <summary>
        /// This checks the name to determine if the range name is a match.
        /// </summary>
        /// <param name="name">Name to look for.</param>
        /// <returns>True if range name is equal to name.</returns>
        public override bool Found(string name)
        {
            // Ordinal and case-sensitive, so range names differing only in case are treated as
            // separate sources.
            return string.Equals(this.MyRangeName, name);
        }
    }
}
