/*
 * Identifies a date-part calendar element by a positive ordinal or a signed offset, a duration
 * type id, a parent duration type id, a calendar and a base element type. Every constructor chains
 * into the last one, which validates the arguments and stores either Offset or Ordinal, so the
 * other stays 0. Equality, hashing and the deterministic identifier all use the same set of
 * fields. ToXml and FromXml round-trip the identity; FromXml resolves the nested calendar and type
 * identities through the adapter id carried by ElementDeserializationContext.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class DatePartCalendarElementIdentity : ReportingCalendarElementIdentity
	{
		private const string OrdinalOrOffsetAttribute = "value";

		private const string IsRelativeAttributeName = "isRelative";

		private const string DurationTypeIdAttributeName = "durationTypeId";

		private const string ParentDurationTypeIdAttributeName = "parentDurationTypeId";

		private const string CalendarIdElementName = "calendarId";

		private const string TypeIdElementName = "typeId";

		public const string XmlElementName = "datePartElement";

		private readonly EntityIdentity typeIdentity;

		/// <summary>
		/// Caches one wrapped element type per (base type identity, duration type id) pair, so
		/// identities that share both values get the same ReportElementType instance.
		/// </summary>
		private static readonly Dictionary<Tuple<EntityIdentity, string>, ReportElementType> types = new Dictionary<Tuple<EntityIdentity, string>, ReportElementType>();

		public int Ordinal
		{
			get;
		}

		public int Offset
		{
			get;
		}

		public override bool IsRelative
		{
			get;
		}

		public string DurationTypeId
		{
			get;
		}

		public string ParentDurationTypeId
		{
			get;
		}

		/// <summary>
		/// Shows "Offset: n" for relative identities and "Ordinal: n" otherwise, because only that
		/// value is meaningful.
		/// </summary>
		private string DebuggerDisplay => FormattableString.Invariant($"{(IsRelative ? "Offset: " + Offset.ToString(CultureInfo.InvariantCulture) : "Ordinal: " + Ordinal.ToString(CultureInfo.InvariantCulture))}; Duration id: {DurationTypeId}; Relative to duration id: {ParentDurationTypeId}");

		public DatePartCalendarElementIdentity(int ordinalOrOffset, bool isRelative, ReportElementType elementType, CalendarIdentity calendarId, string durationTypeId, string parentDurationTypeId)
			: this(ordinalOrOffset, isRelative, elementType?.Id, calendarId, durationTypeId, parentDurationTypeId)
		{
			if (elementType == null)
			{
				throw new ArgumentNullException("elementType");
			}
		}

		public DatePartCalendarElementIdentity(int ordinalOrOffset, bool isRelative, ReportElementType elementType, CalendarIdentity calendarId, string durationTypeId)
			: this(ordinalOrOffset, isRelative, elementType, calendarId, durationTypeId, "0")
		{
		}

		public DatePartCalendarElementIdentity(int ordinalOrOffset, bool isRelative, ReportCalendarElement element, CalendarDurationType parentDurationType)
			: this(ordinalOrOffset, isRelative, element?.Id.ElementType, element?.CalendarId, element?.DurationType?.Id ?? "0", parentDurationType?.Id ?? "0")
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
		}

		/// <summary>
		/// Here "0" stands for "no parent duration type"; the overloads without a parent id pass it
		/// in.
		/// </summary>
		public DatePartCalendarElementIdentity(int ordinalOrOffset, bool isRelative, EntityIdentity elementTypeId, CalendarIdentity calendarId, string durationTypeId, string parentDurationTypeId)
			: base(GetType(elementTypeId, durationTypeId), calendarId)
		{
			// Only absolute identities need an ordinal of 1 or more; a relative offset may be zero
			// or negative, for example -1.
			if (!isRelative && ordinalOrOffset <= 0)
			{
				throw new ArgumentOutOfRangeException("ordinalOrOffset", "Value must be a positive integer for a non-relative identity.");
			}
			if (elementTypeId == (Identity)null)
			{
				throw new ArgumentNullException("elementTypeId");
			}
			if (calendarId == (Identity)null)
			{
				throw new ArgumentNullException("calendarId");
			}
			// The two ids must differ, so a durationTypeId of "0" combined with the default parent
			// "0" throws.
			if (durationTypeId == parentDurationTypeId)
			{
				throw new ArgumentException("Value can't be equal to durationTypeId value.", "parentDurationTypeId");
			}
			IsRelative = isRelative;
			if (isRelative)
			{
				Offset = ordinalOrOffset;
			}
			else
			{
				Ordinal = ordinalOrOffset;
			}
			DurationTypeId = durationTypeId;
			ParentDurationTypeId = parentDurationTypeId;
			typeIdentity = elementTypeId;
		}

		protected override int GetHashCodeInternal()
		{
			return GeneralUtility.CombineHashCodes(base.ElementType, Ordinal, Offset, IsRelative, DurationTypeId, base.CalendarId, ParentDurationTypeId);
		}

		protected override long GetDeterministicUniqueIdentifierInternal()
		{
			return GeneralUtility.CreateDeterministicUniqueIdentifier(base.ElementType, Ordinal, Offset, IsRelative, DurationTypeId, base.CalendarId, ParentDurationTypeId);
		}

		/// <summary>
		/// Fails fast when the base comparison (element type and calendar) or the runtime type
		/// differs, then compares every field that also feeds the hash.
		/// </summary>
		protected override bool EqualsInternal(ReportElementIdentity identity)
		{
			if (!base.EqualsInternal(identity))
			{
				return false;
			}
			if (!(identity is DatePartCalendarElementIdentity datePartCalendarElementIdentity))
			{
				return false;
			}
			return datePartCalendarElementIdentity != (Identity)null && datePartCalendarElementIdentity.Ordinal == Ordinal && datePartCalendarElementIdentity.Offset == Offset && datePartCalendarElementIdentity.IsRelative == IsRelative && datePartCalendarElementIdentity.DurationTypeId == DurationTypeId && datePartCalendarElementIdentity.ParentDurationTypeId == ParentDurationTypeId;
		}

		public override XElement ToXml()
		{
			// The value attribute holds Offset when the identity is relative and Ordinal
			// otherwise. An empty or "0" parent id is left out, so an identity with offset -1,
			// durationTypeId "2" and parent "0" is written as value="-1" isRelative="true"
			// durationTypeId="2" with no parentDurationTypeId attribute.
			return new XElement("datePartElement", new XAttribute("value", XmlConvert.ToString(IsRelative ? Offset : Ordinal)), new XAttribute("isRelative", IsRelative), new XAttribute("durationTypeId", DurationTypeId), (!string.IsNullOrEmpty(ParentDurationTypeId) && !ParentDurationTypeId.EqualsOrdinal("0")) ? new XAttribute("parentDurationTypeId", ParentDurationTypeId) : null, new XElement("calendarId", ((Identity)base.CalendarId).ToXml()), new XElement("typeId", ((Identity)typeIdentity).ToXml()));
		}

		public static DatePartCalendarElementIdentity FromXml(XElement element, ElementDeserializationContext context)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			element.AssertName("datePartElement");
			// Takes the first child element of calendarId and of typeId. If the adapter returns an
			// identity of another type, the cast gives null and the constructor rejects it as
			// null.
			CalendarIdentity calendarId = AdapterObjectCreator.CreateIdentity(context.DataAdapterId, element.Element("calendarId").Elements().First()) as CalendarIdentity;
			EntityIdentity elementTypeId = AdapterObjectCreator.CreateIdentity(context.DataAdapterId, element.Element("typeId").Elements().First()) as EntityIdentity;
			string attributeValue = element.GetAttributeValue("durationTypeId");
			// A missing parentDurationTypeId attribute becomes "0"; an empty parent id written by
			// ToXml therefore reads back as "0".
			return new DatePartCalendarElementIdentity(element.GetAttributeValue<int>("value"), element.GetAttributeValue<bool>("isRelative"), elementTypeId, calendarId, attributeValue, element.Attribute("parentDurationTypeId")?.Value ?? "0");
		}

		private static ReportElementType GetType(EntityIdentity baseTypeId, string durationTypeId)
		{
			Tuple<EntityIdentity, string> key = Tuple.Create(baseTypeId, durationTypeId);
			if (!types.TryGetValue(key, out ReportElementType value))
			{
				value = new WrappedReportElementType(ReportingCalendarElementTypeIdentity.CreateDatePartTypeIdentity(durationTypeId), baseTypeId);
				types.Add(key, value);
			}
			return value;
		}
	}
}
