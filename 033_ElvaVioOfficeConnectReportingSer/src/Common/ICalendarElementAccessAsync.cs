/*
 * Asynchronous contract for resolving calendar elements. Single elements are found by calendar,
 * duration type, reference date and offset, by a date-part or relative identity, or by ordinal. It
 * also returns batches of elements by identity, the elements of another duration type for one
 * element, ordinals, relative identities and display texts.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICalendarElementAccessAsync
    {
        /// <summary>
        /// Marked Obsolete, so any use raises a build warning; the message limits its use to
        /// refresh.
        /// </summary>
        [Obsolete("This is a temporary hack to support refresh. Do not use this anywhere else.")]
        Task<CalendarResult> GetCalendarResultAsync();

        Task<ReportCalendarElement> GetElementAsync(
            CalendarIdentity calendarId, 
            CalendarDurationType durationType, 
            CalendarDurationType relativeToDurationType, 
            DateTime referenceDate, 
            int offset);

        Task<ReportCalendarElement> GetElementAsync(
            CalendarIdentity calendarId, CalendarDurationType durationType, DateTime referenceDate, int offset);

        Task<ReportCalendarElement> GetElementAsync(DatePartCalendarElementIdentity datePartIdentity, DateTime relativeDate);

        Task<ReportCalendarElement> GetElementAsync(RelativeCalendarElementIdentity relativeIdentity, DateTime relativeDate);

        /// <summary>
        /// The first overload takes no reference date, while the second resolves the same
        /// identities against the given reference date.
        /// </summary>
        Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(IEnumerable<CalendarElementIdentity> identities);

        Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(IEnumerable<CalendarElementIdentity> identities, DateTime referenceDate);

        /// <summary>
        /// Returns several elements, because one element can map to many elements of another
        /// duration type.
        /// </summary>
        Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(ReportCalendarElement element, CalendarDurationType newDurationType);

        Task<ReportCalendarElement> GetElementByOrdinalAsync(
            CalendarIdentity calendarId, CalendarDurationType durationType, int ordinal);

        Task<ReportCalendarElement> GetElementByOrdinalAsync(
            CalendarIdentity calendarId, 
            CalendarDurationType durationType, 
            CalendarDurationType relativeToDurationType, 
            int ordinal, 
            DateTime referenceDate);

        Task<int> GetElementOrdinalAsync(
            CalendarIdentity calendarId, 
            CalendarDurationType durationType, 
            CalendarDurationType relativeToDurationType, 
            DateTime referenceDate);

        /// <summary>
        /// Batch results are keyed by Identity, so each requested element can be matched to its
        /// answer.
        /// </summary>
        Task<IKeyedResult<Identity, CalendarElementIdentity>> GetRelativeElementIdentitiesAsync(
            IEnumerable<ReportCalendarElement> elements, DateTime relativeDate);

        /// <summary>
        /// Display texts are keyed by Identity in the same way, one entry per requested identity.
        /// </summary>
        Task<IKeyedResult<Identity, string>> GetDisplayTextAsync(IEnumerable<ReportingCalendarElementIdentity> identities);
    }
}
