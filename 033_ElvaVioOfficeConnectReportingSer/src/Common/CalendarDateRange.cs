using System;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    /// <summary>
    /// The earliest and latest dates covered by the calendars of an instance.
    /// </summary>
    public class CalendarDateRange
    {
        public CalendarDateRange(DateTime earliestCalendarDate, DateTime latestCalendarDate)
        {
            EarliestCalendarDate = earliestCalendarDate;
            LatestCalendarDate = latestCalendarDate;
        }

        public DateTime EarliestCalendarDate { get; }

        public DateTime LatestCalendarDate { get; }

        /// <summary>
        /// Returns the date without its time when it lies in the range; a date before the range
        /// gives the earliest date and any other date outside it the latest.
        /// </summary>
        public DateTime GetValidReportDate(DateTime dateToValidate)
        {
            var calendarDate = dateToValidate.Date;
            if (calendarDate >= EarliestCalendarDate && calendarDate <= LatestCalendarDate)
            {
                return calendarDate;
            }

            return EarliestCalendarDate > calendarDate ? EarliestCalendarDate : LatestCalendarDate;
        }
    }
}
