/*
 * Holds an earliest and a latest calendar date as an immutable pair; the constructor does not
 * check their order.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class CalendarRange
    {
        public DateTime EarliestCalendarDate { get; }

        public DateTime LatestCalendarDate { get; }

        public CalendarRange(DateTime earliestDate, DateTime latestDate)
        {
            this.EarliestCalendarDate = earliestDate;
            this.LatestCalendarDate = latestDate;
        }
    }
}
