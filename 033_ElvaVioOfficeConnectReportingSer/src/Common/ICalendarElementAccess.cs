/*
 * Synchronous contract for resolving reporting calendar elements, extending the asynchronous
 * contract. Elements are looked up by identity, optionally against a reference date, or by
 * calendar, duration type and date, with an optional offset or by end date. It also returns
 * display text and turns an element into an identity relative to a given date.
 */
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICalendarElementAccess : ICalendarElementAccessAsync
    {
        ReportCalendarElement GetElement(CalendarElementIdentity identity);

        ReportCalendarElement GetElement(CalendarElementIdentity identity, DateTime referenceDate);

        ReportCalendarElement GetElement(
            CalendarIdentity calendarId, 
            CalendarDurationType durationType, 
            DateTime referenceDate);

        ReportCalendarElement GetElement(
            CalendarIdentity calendarId, CalendarDurationType durationType, DateTime referenceDate, int offset);

        ReportCalendarElement GetElementByEndDate(
            CalendarIdentity calendarId, CalendarDurationType durationType, DateTime endDate);

        string GetDisplayText(ReportingCalendarElementIdentity identity);

        CalendarElementIdentity GetRelativeElementIdentity(ReportCalendarElement element, DateTime relativeDate);
    }
}
