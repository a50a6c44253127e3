using System;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents report element that participates in calendars.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
	public class ReportCalendarElement : ReportElement
	{
		/// <summary>
		/// Gets the calendar identity.
		/// </summary>
		public CalendarIdentity CalendarId => ((CalendarElementIdentity)Id).CalendarId;
		/// <summary>
		/// Set only by the constructor that takes a time hierarchy. Elements made through the other
		/// constructor leave it null.
		/// </summary>
		public TimeHierarchyIdentity TimeHierarchyIdentity { get; private set; }
		/// <summary>
		/// Gets calendar element identity.
		/// </summary>
		public CalendarElementIdentity CalendarElementId => Id as CalendarElementIdentity;

		/// <summary>
		/// Gets the duration type of the time interval represented by this element.
		/// </summary>
		public CalendarDurationType DurationType { get; private set; }
		/// <summary>
		/// Gets the date that this element represents is the start of the time interval.
		/// </summary>
		public DateTime StartDate { get; private set; }
		/// <summary>
		/// Gets the date that this element represents is the end of the time interval.
		/// </summary>
		public DateTime EndDate { get; private set; }

		/// <summary>
		/// Initializes ReportCalendarElement
		/// </summary>
		public ReportCalendarElement(CalendarElementIdentity id, string name, string description, DateTime startDate, DateTime endDate, CalendarDurationType durationType)
			: base(id, name, description)
		{
			// The base constructor has already run before this check, so the null check guards
			// only this class's use of the id.
			if (id == null)
			{
				throw new ArgumentNullException(nameof(id));
			}

			// The time of day is dropped so comparisons work on whole days. For example, an end of
			// 31 Jan 17:00 becomes 31 Jan 00:00.
			StartDate = startDate.Date;
			EndDate = endDate.Date;
			DurationType = durationType;
		}

		public ReportCalendarElement(CalendarElementIdentity id,
			TimeHierarchyIdentity timeHierarchyIdentity, string name, string description,
			DateTime startDate, DateTime endDate, CalendarDurationType durationType)
			: this(id, name, description, startDate, endDate, durationType)
		{
			TimeHierarchyIdentity = timeHierarchyIdentity ?? throw new ArgumentNullException(nameof(timeHierarchyIdentity));
		}

		/// <summary>
		/// Returns whether this element (time interval) contains the element (time interval) passed in
		/// </summary>
		/// <param name="element">Element to check for inclusion in this element</param>
		/// <returns>Whether this element contains the element passed in</returns>
		public bool Contains(ReportCalendarElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// Both bounds are inclusive, so an element contains itself and any interval with equal
			// start or end.
			return StartDate <= element.StartDate && EndDate >= element.EndDate;
		}

		/// <summary>
		/// Returns whether the calendar element represents a time interval that contains the given date.
		/// </summary>
		/// <param name="date">The date to check for inclusion in the time interval</param>
		/// <returns>Whether the element contains the date passed in.</returns>
		public bool Contains(DateTime date)
		{
			// Inclusive on both ends. A date with a time part after midnight on the end day falls
			// inside, because only its day is compared with the truncated EndDate.
			return StartDate <= date && EndDate >= date.Date;
		}

		private string DebuggerDisplay => FormattableString.Invariant($"Name: {Name} ({StartDate.ToShortDateString()}-{EndDate.ToShortDateString()}); Duration type: {DurationType.Name}");
	}
}
