/*
 * Contract for a cache of element and calendar results for each data instance. It raises
 * ElementsLoaded with the instance whose elements were loaded.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface IDataAccessCache
    {
        event EventHandler<ElementsLoadedEventArgs> ElementsLoaded;

        Task<ReportElementResult> GetElementsAsync(DataInstance instance);

        Task<CalendarResult> GetCalendarResultAsync(DataInstance instance);
    }
}
