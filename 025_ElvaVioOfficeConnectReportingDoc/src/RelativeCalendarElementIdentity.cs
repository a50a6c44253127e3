/*
 * Identifies a calendar element by its calendar, a duration type id and an integer offset, and
 * always reports itself as relative. Equality adds the duration type id and offset to the base
 * comparison, while the hash code and deterministic identifier combine them with the calendar id.
 * ToXml writes the offset, duration type id, calendar id and type id, and FromXml reads them back
 * using the context's data adapter id.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public class RelativeCalendarElementIdentity : ReportingCalendarElementIdentity
    {
        public const string XmlElementName = "relativeCalendarElement";

        public string DurationTypeId { get; }
        public int Offset { get; }

        public override bool IsRelative => true;

        /// <summary>
        /// The chained call runs before this body, so its arguments tolerate a null element; a
        /// missing duration type gives the duration type id "0".
        /// </summary>
        public RelativeCalendarElementIdentity(ReportCalendarElement calendarElement, int offset)
            : this(calendarElement?.Id.ElementType, calendarElement?.CalendarId, calendarElement?.DurationType?.Id ?? 0.ToString(), offset)
        {
            if (calendarElement == null)
            {
                throw new ArgumentNullException(nameof(calendarElement));
            }
        }

        public RelativeCalendarElementIdentity(ReportElementType elementType, CalendarIdentity calendarId, string durationTypeId, int offset)
            : base(elementType, calendarId)
        {
            DurationTypeId = durationTypeId;
            Offset = offset;
        }

        protected override int GetHashCodeInternal()
        {
            // Combines the calendar id, duration type id and offset; the element type does not
            // feed into the hash.
            return GeneralUtility.CombineHashCodes(CalendarId, DurationTypeId, Offset);
        }

        protected override long GetDeterministicUniqueIdentifierInternal()
        {
            return GeneralUtility.CreateDeterministicUniqueIdentifier(this.CalendarId, this.DurationTypeId, this.Offset);
        }

        public override XElement ToXml()
        {
            // Offset and duration type id go into attributes; the calendar id and element type id
            // are nested inside wrapper elements that FromXml unwraps.
            return new XElement(XmlElementName,
                new XAttribute("offset", XmlConvert.ToString(Offset)),
                new XAttribute("durationTypeId", DurationTypeId),
                new XElement("calendarId", CalendarId.ToXml()),
                new XElement("typeId", ElementType.Id.ToXml()));
        }

        public static RelativeCalendarElementIdentity FromXml(XElement element, ElementDeserializationContext context)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            element.AssertName(XmlElementName);

            var calendarElement = element.GetElement("calendarId");
            // Only the first child of the wrapper is read; the as cast yields null if the created
            // identity is not a CalendarIdentity.
            var calendarId = AdapterObjectCreator.CreateIdentity(context.DataAdapterId, calendarElement.Elements().First()) as CalendarIdentity;

            var typeElement = element.GetElement("typeId");
            var elementtype = AdapterObjectCreator.CreateIdentity(context.DataAdapterId, typeElement.Elements().First()) as EntityIdentity;
            var durationTypeId = element.GetAttributeValue("durationTypeId");
            var offset = element.GetAttributeValue<int>("offset");
            // The entity identity read from typeId is passed as both arguments of the wrapped
            // type.
            var elementTypeToReturn = new WrappedReportElementType(elementtype, elementtype);
            return new RelativeCalendarElementIdentity(elementTypeToReturn, calendarId, durationTypeId, offset);
        }

        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            // The base comparison runs first; only if it matches are the duration type id,
            // compared ordinally and so case-sensitively, and the offset checked.
            var eq = base.EqualsInternal(identity);
            if (!eq)
            {
                return false;
            }

            var rcid = identity as RelativeCalendarElementIdentity;
            if(rcid == null)
            {
                return false;
            }

            return string.CompareOrdinal(DurationTypeId, rcid.DurationTypeId) == 0 && Offset == rcid.Offset;
        }
    }
}
