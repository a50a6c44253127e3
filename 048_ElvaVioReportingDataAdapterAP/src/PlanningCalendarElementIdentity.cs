/*
 * Identifies a single time element of the planning calendar by a string id, and always binds it to
 * one fixed default calendar identity. Equality and hashing use the element type and the id, with
 * ids compared ordinally. LegacyId is carried along but plays no part in either, so two identities
 * that differ only in LegacyId are equal. ToXml and FromXml convert to and from a calendarElement
 * node, and the element type is supplied by the caller when reading back.
 */
using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class PlanningCalendarElementIdentity : CalendarElementIdentity, IPlanningElementIdentity
    {
        private const string DefaultCalendarId = "1000";

        public static SimpleCalendarIdentity DefaultCalendarIdentity { get; } = new SimpleCalendarIdentity(DefaultCalendarId);

        /// <summary>
        /// The XML element type name for an PlanningCalendarElementIdentity.
        /// </summary>
        public const string XmlElementName = "calendarElement";

        /// <summary>
        /// Gets the unique tenant-level id for this element.
        /// </summary>
        public string Id { get; }

        public string LegacyId { get; }

        public PlanningElementType PlanningElementType { get; }

        /// <summary>
        /// Public callers always get the standard time element type; the internal overloads let a
        /// type factory supply its own.
        /// </summary>
        public PlanningCalendarElementIdentity(string id) : this(id, PlanningElementType.TimeElementType)
        {
        }

        internal PlanningCalendarElementIdentity(string id, PlanningElementType timeElementType)
            : base(timeElementType, DefaultCalendarIdentity)
        {
            Id = id;
            PlanningElementType = timeElementType;
        }

        internal PlanningCalendarElementIdentity(string id, string legacyId, PlanningElementType timeElementType) : this(id, timeElementType)
        {
            LegacyId = legacyId;
        }

        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(Id, ElementType);
        }

        protected override long GetDeterministicUniqueIdentifierInternal()
        {
            // Built from the fields EqualsInternal compares, so equal identities share it.
            return GeneralUtility.CreateDeterministicUniqueIdentifier(ElementType, Id);
        }

        public override XElement ToXml()
        {
            // Writes only the id, calendar and element type; LegacyId is not part of the XML.
            return new XElement(XmlElementName,
                new XAttribute(IdAttributeName, Id),
                CalendarId.ToXml(),
                ElementType.Id.ToXml());
        }

        /// <summary>
        /// The element type written by ToXml is not read back here; the caller passes it. The node
        /// name is checked with AssertName before the id is read, and a missing id attribute yields
        /// the id "0".
        /// </summary>
        public static PlanningCalendarElementIdentity FromXml(XElement element, PlanningElementType timeElementType)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);
            return new PlanningCalendarElementIdentity(element.Attribute(IdAttributeName)?.Value ?? "0", timeElementType);
        }

        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            // The base comparison runs first; after that, any identity that is not of this class
            // is unequal.
            if (!base.EqualsInternal(identity))
            {
                return false;
            }

            var other = identity as PlanningCalendarElementIdentity;
            if (other == null)
            {
                return false;
            }

            return Id.EqualsOrdinal(other.Id);
        }
    }
}
