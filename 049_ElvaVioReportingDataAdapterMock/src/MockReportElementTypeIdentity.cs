using System;
using System.Globalization;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Identity of a mock element type: an entity type and a number that tells types of the same
    /// entity type apart (e.g. the dimensions).
    /// </summary>
    public sealed class MockReportElementTypeIdentity : EntityIdentity
    {
        /// <summary>
        /// The XML element name of this identity.
        /// </summary>
        public const string XmlElementName = "type";

        private const string EntityTypeAttributeName = "entityType";
        private const string IdAttributeName = "id";

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportElementTypeIdentity"/> class
        /// for the one type of an entity type.
        /// </summary>
        /// <param name="entityType">The entity type.</param>
        public MockReportElementTypeIdentity(EntityType entityType)
            : this(entityType, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportElementTypeIdentity"/> class.
        /// </summary>
        /// <param name="entityType">The entity type.</param>
        /// <param name="id">The type number.</param>
        public MockReportElementTypeIdentity(EntityType entityType, int id)
        {
            this.EntityType = entityType;
            this.Id = id;
        }

        /// <summary>
        /// Gets the entity type.
        /// </summary>
        public EntityType EntityType { get; }

        /// <summary>
        /// Gets the type number.
        /// </summary>
        public int Id { get; }

        /// <inheritdoc />
        public override bool Equals(Identity other)
        {
            return other is MockReportElementTypeIdentity identity
                && this.EntityType == identity.EntityType
                && this.Id == identity.Id;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(this.EntityType, this.Id);
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(EntityTypeAttributeName, this.EntityType.ToString()),
                new XAttribute(IdAttributeName, this.Id.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Reads an identity from its XML form.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The identity.</returns>
        public static MockReportElementTypeIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);
            var entityType = (EntityType)Enum.Parse(typeof(EntityType), element.GetAttributeValue(EntityTypeAttributeName));

            return new MockReportElementTypeIdentity(entityType, element.GetAttributeValue<int>(IdAttributeName));
        }
    }
}
