using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Handles displaying the set of cells affected by the current label suppressions.
    /// </summary>
    public interface ISuppressionLocationsClient
    {
        /// <summary>
        /// Gets if the client can be shown for the current workbook and worksheet.
        /// </summary>
        bool CanShow(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager);

        /// <summary>
        /// Shows the suppression locations.
        /// </summary>
        void Show(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager, DataSession dataSession, IApplicationSettings applicationSettings);
    }
}
