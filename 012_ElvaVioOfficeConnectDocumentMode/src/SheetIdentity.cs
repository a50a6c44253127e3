using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Represents a sheet identity.
    /// </summary>
    public class SheetIdentity : Identity
    {
        private const string XmlElementName = "sheet";
        private const string IdAttributeName = "Id";
        private const string NameAttributeName = "Name";

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetIdentity"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="id">The Id.</param>
        public SheetIdentity(string name, Guid id)
        {
            // At least one of name and id must be set; a name with an empty Guid is allowed.
            if (string.IsNullOrEmpty(name) && id == Guid.Empty)
            {
                throw new ArgumentException("Either name or id should be set when creating a sheet identity");
            }

            this.Name = name;
            this.Id = id;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetIdentity"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public SheetIdentity(string name)
            : this(name, Guid.Empty)
        {
        }
        
        /// <summary>
        /// Gets the hash code for the instance.
        /// </summary>
        protected override int GetHashCodeInternal()
        {
            // Both fields take part in the hash, matching the equality check below.
            return GeneralUtility.CombineHashCodes(this.Id, this.Name);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Identity" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Identity" /> to compare with the current <see cref="Identity" />.</param>
        public override bool Equals(Identity other)
        {
            // Comparing with a different Identity subtype returns false.
            return this.Equals(other as SheetIdentity);
        }

        /// <summary>
        /// Determines whether the specified <see cref="SheetIdentity" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="SheetIdentity" /> to compare with the current <see cref="SheetIdentity" />.</param>
        public bool Equals(SheetIdentity other)
        {
            if (other == null)
            {
                return false;
            }
            // Names compare ordinally, so identities that differ only in letter case are not
            // equal.
            return
                this.Id == other.Id
                && string.Equals(this.Name, other.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Serialize the identity to an XML element.
        /// </summary>
        /// <returns>XML element.</returns>
        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, this.Id),
                this.Name == null ? null : new XAttribute(NameAttributeName, this.Name));
        }
    }
}
