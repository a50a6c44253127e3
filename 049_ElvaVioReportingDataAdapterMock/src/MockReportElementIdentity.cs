using System;
using System.Globalization;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Identity of a mock report element: a number, unique within the element type.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ElementType.Name} {Id}")]
    public class MockReportElementIdentity : ReportElementIdentity
    {
        /// <summary>
        /// The XML element name of this identity.
        /// </summary>
        public const string XmlElementName = "mockElement";

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportElementIdentity"/> class.
        /// </summary>
        /// <param name="id">The element number.</param>
        /// <param name="elementType">The element type.</param>
        public MockReportElementIdentity(int id, ReportElementType elementType)
            : base(elementType)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }

            this.Id = id;
        }

        /// <summary>
        /// Gets the element number.
        /// </summary>
        public int Id { get; }

        /// <inheritdoc />
        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            return identity is MockReportElementIdentity other
                && this.Id == other.Id
                && this.ElementType.Equals(other.ElementType);
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(this.Id, this.ElementType);
        }

        /// <summary>
        /// The element type identity fills the high half and the element number the low half,
        /// so equal identities always give the same identifier.
        /// </summary>
        protected override long GetDeterministicUniqueIdentifierInternal()
        {
            return ((long)this.ElementType.Id.GetHashCode() << 32) | (uint)this.Id;
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, this.Id.ToString(CultureInfo.InvariantCulture)),
                this.ElementType.Id.ToXml());
        }

        /// <summary>
        /// Reads an identity from its XML form.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The identity.</returns>
        public static MockReportElementIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);
            var typeIdentity = MockReportElementTypeIdentity.FromXml(element.GetElement(MockReportElementTypeIdentity.XmlElementName));

            // Element types are equal by identity, so the rebuilt type matches the original one.
            return new MockReportElementIdentity(element.GetAttributeValue<int>(IdAttributeName), new MockReportElementType(typeIdentity));
        }
    }
}
