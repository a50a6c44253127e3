/*
 * Opens a workbook's document data within a data session, and reports whether a workbook contains
 * document data at all.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface IDocumentDataProvider
    {
        LoadDocumentResult Open(IWorkbookClient workbookClient, DataSession dataSession);

        bool ContainsDocumentData(IWorkbookClient workbookClient);
    }
}
