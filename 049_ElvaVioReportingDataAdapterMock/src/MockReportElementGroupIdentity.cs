using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Identity of a mock group node, by name.
    /// </summary>
    public sealed class MockReportElementGroupIdentity : EntityIdentity
    {
        /// <summary>
        /// The XML element name of this identity.
        /// </summary>
        public const string XmlElementName = "group";

        private const string IdAttributeName = "id";

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportElementGroupIdentity"/> class.
        /// </summary>
        /// <param name="id">The group name.</param>
        public MockReportElementGroupIdentity(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(id));
            }

            this.Id = id;
        }

        /// <summary>
        /// Gets the group name.
        /// </summary>
        public string Id { get; }

        /// <inheritdoc />
        public override bool Equals(Identity other)
        {
            return other is MockReportElementGroupIdentity identity && this.Id.EqualsOrdinal(identity.Id);
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return this.Id.GetHashCode(StringComparison.Ordinal);
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(XmlElementName, new XAttribute(IdAttributeName, this.Id));
        }

        /// <summary>
        /// Reads an identity from its XML form.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The identity.</returns>
        public static MockReportElementGroupIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);

            return new MockReportElementGroupIdentity(element.GetAttributeValue(IdAttributeName));
        }
    }
}
