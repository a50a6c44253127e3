using System;
using System.Globalization;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Identity of a period of the mock calendar: a number such as 2014 (a year), 20141 (a
    /// quarter) or 201407 (a month).
    /// </summary>
    public class MockCalendarElementIdentity : CalendarElementIdentity
    {
        /// <summary>
        /// The XML element name of this identity.
        /// </summary>
        public const string XmlElementName = "mockCalendarElement";

        /// <summary>
        /// Gets the identity of the one mock calendar.
        /// </summary>
        public static SimpleCalendarIdentity CalendarIdentity { get; } = new SimpleCalendarIdentity("MockCalendar");

        /// <summary>
        /// Initializes a new instance of the <see cref="MockCalendarElementIdentity"/> class.
        /// </summary>
        /// <param name="elementType">The calendar element type.</param>
        /// <param name="id">The period number.</param>
        public MockCalendarElementIdentity(ReportElementType elementType, int id)
            : base(elementType, CalendarIdentity)
        {
            this.Id = id;
        }

        /// <summary>
        /// Gets the period number.
        /// </summary>
        public int Id { get; }

        /// <inheritdoc />
        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            return base.EqualsInternal(identity)
                && identity is MockCalendarElementIdentity other
                && this.Id == other.Id;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(this.Id, this.ElementType);
        }

        /// <summary>
        /// The element type identity fills the high half and the period number the low half.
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
        /// Reads an identity written by <see cref="ToXml"/>.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The identity.</returns>
        public static MockCalendarElementIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);
            var typeIdentity = MockReportElementTypeIdentity.FromXml(element.GetElement(MockReportElementTypeIdentity.XmlElementName));
            return new MockCalendarElementIdentity(new MockReportElementType(typeIdentity), element.GetAttributeValue<int>(IdAttributeName));
        }
    }
}
