/*
 * Shows an element selection for given report criteria and returns the chosen result.
 */
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IElementSelectionClient
    {
        ElementSelectionResult ShowElementSelection(ReportCriteria reportCriteria);
    }
}
