/*
 * Asks for a repeating report selection within a data session for a named report, excluding given
 * element types.
 */
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IRepeatingReportClient
    {
        RepeatingReportSelectionResult GetSelection(DataSession dataSession, string reportName, IEnumerable<ReportElementType> excludedTypes);
    }
}
