using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Identity of one value of a mock instance property.
    /// </summary>
    public sealed class MockInstancePropertyValueIdentity : InstancePropertyValueIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockInstancePropertyValueIdentity"/> class.
        /// </summary>
        /// <param name="propertyIdentity">The property the value belongs to.</param>
        /// <param name="id">The value identifier.</param>
        public MockInstancePropertyValueIdentity(MockInstancePropertyIdentity propertyIdentity, string id)
            : base(propertyIdentity)
        {
            if (propertyIdentity == null)
            {
                throw new ArgumentNullException(nameof(propertyIdentity));
            }

            this.Id = id;
        }

        /// <summary>
        /// Gets the value identifier.
        /// </summary>
        public string Id { get; }

        /// <inheritdoc />
        public override bool Equals(Identity other)
        {
            return other is MockInstancePropertyValueIdentity identity
                && this.PropertyIdentity.Equals(identity.PropertyIdentity)
                && string.Equals(this.Id, identity.Id, StringComparison.Ordinal);
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(this.PropertyIdentity, this.Id);
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, this.Id),
                this.PropertyIdentity.ToXml());
        }

        /// <summary>
        /// Reads an identity written by <see cref="ToXml"/>.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The identity.</returns>
        public static MockInstancePropertyValueIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);
            var propertyIdentity = MockInstancePropertyIdentity.FromXml(element.GetElement(MockInstancePropertyIdentity.XmlElementName));
            return new MockInstancePropertyValueIdentity(propertyIdentity, element.GetAttributeValue(IdAttributeName));
        }
    }
}
