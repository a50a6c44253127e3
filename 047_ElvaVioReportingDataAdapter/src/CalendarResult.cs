using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents all calendars available for the user, its element hierarchies and metadata.
	/// </summary>
	public sealed class CalendarResult
	{
		/// <summary>
		/// Gets the list of source calendars.
		/// </summary>
		public IEnumerable<SourceCalendar> Calendars => calendars.Values;

		/// <summary>
		/// Keyed by calendar identity, so lookups rely on the identity types' value equality and
		/// hash codes.
		/// </summary>
		private readonly Dictionary<CalendarIdentity, SourceCalendar> calendars;

		/// <summary>
		/// Initializes a new instance of the <see cref="CalendarResult"/> class using a list of calendars.
		/// </summary>
		public CalendarResult(IEnumerable<SourceCalendar> calendars)
		{
			if (calendars.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(calendars));
			}

			// ToDictionary throws if two calendars share an Id, so duplicate calendars fail at
			// construction.
			this.calendars = calendars.ToDictionary(c => c.Id);
		}

		/// <summary>
		/// Gets the calendar element for a specific calendar represented by <paramref name="calendarId"/>,
		/// duration type represented by <paramref name="durationType"/>,
		/// and a date within the calendar element.
		/// </summary>
		/// <param name="calendarId">A calendar identity.</param>
		/// <param name="durationType">A calendar duration type.</param>
		/// <param name="date">A date.</param>
		/// <returns>Returns the element in the specified calendar that as a duration type equal to <paramref name="durationType"/> and
		/// for which <paramref name="date"/> falls between its start and end date.</returns>
		public ReportCalendarElement GetElement(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime date)
		{
			if (calendarId == null)
			{
				throw new ArgumentNullException(nameof(calendarId));
			}
			if (durationType == null)
			{
				throw new ArgumentNullException(nameof(durationType));
			}

			// An unknown calendar id throws DataAdapterException here rather than returning null.
			return GetCalendar(calendarId).GetElement(durationType, date);
		}

		/// <summary>
		/// Gets the calendar element for a specific calendar represented by <paramref name="calendarId"/>,
		/// duration type represented by <paramref name="durationType"/>,
		/// and a relative offset from a date within the calendar element.
		/// </summary>
		/// <param name="calendarId">A calendar identity.</param>
		/// <param name="durationType">A calendar duration type.</param>
		/// <param name="date">A date.</param>
		/// <param name="offset">A relative offset from the element having <paramref name="date"/>.</param>
		/// <returns>Returns the element in the specified calendar that as a duration type equal to <paramref name="durationType"/> and
		/// for which <paramref name="date"/> falls between its start and end date; with a relative offset withing the calendar
		/// equal to <paramref name="offset"/>. Null if no element matching criteria is found.</returns>
		public ReportCalendarElement GetElement(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime date, int offset)
		{
			if (calendarId == null)
			{
				throw new ArgumentNullException(nameof(calendarId));
			}
			if (durationType == null)
			{
				throw new ArgumentNullException(nameof(durationType));
			}

			// The offset counts steps from the element containing the date, within the same
			// duration type. For example, offset -1 on a monthly type gives the month before.
			return GetCalendar(calendarId).GetElement(durationType, date, offset);
		}

		/// <summary>
		/// Gets the calendar element for a specific calendar represented by <paramref name="calendarId"/>,
		/// duration type represented by <paramref name="durationType"/>,
		/// and end date within the calendar element.
		/// </summary>
		/// <param name="calendarId">A calendar identity.</param>
		/// <param name="durationType">A calendar duration type.</param>
		/// <param name="endDate">The end date of the calendar element sought after.</param>
		/// <returns>Returns the element in the specified calendar that as a duration type equal to <paramref name="durationType"/> and
		/// having the specified <paramref name="endDate"/>. Null if no element matching criteria is found.</returns>
		public ReportCalendarElement GetElementByEndDate(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime endDate)
		{
			if (calendarId == null)
			{
				throw new ArgumentNullException(nameof(calendarId));
			}
			if (durationType == null)
			{
				throw new ArgumentNullException(nameof(durationType));
			}

			return GetCalendar(calendarId).GetElementByEndDate(durationType, endDate);
		}

		/// <summary>
		/// Rebuilds calendars from a flat element result by gathering every calendar element under
		/// the calendar group nodes.
		/// </summary>
		public static CalendarResult FromElementResult(ReportElementResult elementResult)
		{
			if (elementResult == null)
			{
				throw new ArgumentNullException(nameof(elementResult));
			}
			// This check covers only the group nodes. Groups with no calendar descendants leave
			// the list empty, and the constructor then throws.
			if (!elementResult.CalendarGroupNodes.Any())
			{
				throw new ArgumentException("Value doesn't have any calendars.", nameof(elementResult));
			}

			// Non-calendar values are dropped by OfType, and grouping by CalendarId gives one
			// source calendar per distinct calendar identity.
			var calendarGroupedElements =
				elementResult.CalendarGroupNodes
					 .SelectMany(n => n.Descendants)
					 .Select(n => n.Value)
					 .OfType<ReportCalendarElement>()
					 .GroupBy(e => e.CalendarId);

			var calendars = new List<SourceCalendar>();
			foreach (var calendarGroupedElement in calendarGroupedElements)
			{
				// Name and description are not carried by the elements, so the rebuilt calendars
				// have none.
				calendars.Add(
					new SourceCalendar(
						id: calendarGroupedElement.Key
						, name: null
						, description: null
						, calendarElements: calendarGroupedElement));
			}

			return new CalendarResult(calendars);
		}

		private SourceCalendar GetCalendar(CalendarIdentity id)
		{
			SourceCalendar calendar;
			if (!calendars.TryGetValue(id, out calendar))
			{
				throw new DataAdapterException("Unknown calendar.");
			}

			return calendar;
		}
	}
}
