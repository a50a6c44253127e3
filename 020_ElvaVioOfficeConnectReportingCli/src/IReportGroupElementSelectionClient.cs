/*
 * Gets an element selection for a named report group within a data session.
 */
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IReportGroupElementSelectionClient
    {
        ElementSelectionResult GetElementSelection(DataSession dataSession, ReportGroup reportGroup, string groupName);
    }
}
