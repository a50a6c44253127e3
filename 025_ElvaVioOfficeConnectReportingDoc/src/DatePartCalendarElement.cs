/*
 * Represents a date-part calendar element whose ordinal, offset and relative flag are read from
 * its identity. It either carries DateTime.MinValue dates or copies the dates and duration type of
 * another element, and any label id yields its name.
 */
using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	public class DatePartCalendarElement : ReportCalendarElement
	{
		private readonly DatePartCalendarElementIdentity identity;

		public bool IsRelative => identity.IsRelative;

		public int Ordinal => identity.Ordinal;

		public int Offset => identity.Offset;

		public DatePartCalendarElement(DatePartCalendarElementIdentity id, string name, CalendarDurationType durationType)
			: base(id, name, string.Empty, DateTime.MinValue, DateTime.MinValue, durationType)
		{
			identity = id;
		}

		public DatePartCalendarElement(DatePartCalendarElementIdentity id, string name, ReportCalendarElement element)
			: base(id, name, string.Empty, element?.StartDate ?? DateTime.MinValue, element?.EndDate ?? DateTime.MinValue, element?.DurationType)
		{
			identity = id;
		}

		public override string GetLabelValue(int labelId)
		{
			return Name;
		}
	}
}
