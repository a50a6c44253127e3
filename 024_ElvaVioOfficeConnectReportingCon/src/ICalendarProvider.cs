using ElvaVio.OfficeConnect.Reporting.Services.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Gives the calendars of an instance: their range and duration types, and their elements.
    /// </summary>
    public interface ICalendarProvider : ICalendarInfoProvider, ICalendarElementAccess
    {
    }
}
