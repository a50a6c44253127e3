using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Identity of a property of the mock data instances (see <see cref="MockUtilities.MockInstanceProperty"/>).
    /// </summary>
    public sealed class MockInstancePropertyIdentity : Identity
    {
        /// <summary>
        /// The XML element name of this identity.
        /// </summary>
        public const string XmlElementName = "propertyType";

        /// <summary>
        /// The effective date property.
        /// </summary>
        public static readonly MockInstancePropertyIdentity EffectiveDateIdentity = new MockInstancePropertyIdentity(MockUtilities.MockInstanceProperty.EffectiveDate);

        /// <summary>
        /// The color property.
        /// </summary>
        public static readonly MockInstancePropertyIdentity ColorIdentity = new MockInstancePropertyIdentity(MockUtilities.MockInstanceProperty.Color);

        private MockInstancePropertyIdentity(MockUtilities.MockInstanceProperty property)
        {
            this.Property = property;
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        public MockUtilities.MockInstanceProperty Property { get; }

        /// <inheritdoc />
        public override bool Equals(Identity other)
        {
            return other is MockInstancePropertyIdentity identity && this.Property == identity.Property;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return this.Property.GetHashCode();
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(XmlElementName, new XAttribute("id", this.Property.ToString()));
        }

        /// <summary>
        /// Reads an identity written by <see cref="ToXml"/>.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The identity.</returns>
        public static MockInstancePropertyIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);
            return new MockInstancePropertyIdentity((MockUtilities.MockInstanceProperty)System.Enum.Parse(typeof(MockUtilities.MockInstanceProperty), element.GetAttributeValue("id")));
        }
    }
}
