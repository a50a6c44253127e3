using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Model identity to differentiate model objects with same model id from different data sources.
    /// </summary>
    public class DataInstanceIdentity : Identity
    {
        private readonly int id;

        public const string XmlElementName = "instance";
        private const string IdAttributeName = "id";

        /// <summary>
        /// Unique Id of the data sourcce.
        /// </summary>
        public int Id => this.id;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DataInstanceIdentity(int id)
        {
            this.id = id;
        }

        /// <see cref="Identity.Equals(Identity)"/>
        public override bool Equals(Identity other)
        {
            // Null and identities of any other Identity type are never equal here, even when they
            // carry the same number.
            if (!(other is DataInstanceIdentity otherId))
            {
                return false;
            }

            return (this.Id == otherId.Id);
        }

        protected override int GetHashCodeInternal()
        {
            // The id itself is the hash, so equal ids always hash alike, matching Equals.
            return this.Id;
        }

        /// <summary>
        /// Get XML representation.
        /// </summary>
        public override XElement ToXml()
        {
            // Id 42 gives <instance id="42" />, the form FromXml reads back.
            return new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, this.Id));
        }

        /// <summary>
        /// Parse data source identity from XML.
        /// </summary>
        public static DataInstanceIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);
            int id = element.GetAttributeValue<int>(IdAttributeName);

            return new DataInstanceIdentity(id);
        }
    }
}
