/*
 * Shows a dialog over a set of ElementInfo items, using the given report element navigation, and
 * returns the user's pivot selection synchronously.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ICoordinatePivotClient
    {
        CoordinatePivotUserSelection ShowDialog(IEnumerable<ElementInfo> elements, IReportElementNavigation reportElementNavigation);
    }
}
