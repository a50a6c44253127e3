/*
 * Contract that finds writable coordinates in a named book of a document within a report scope,
 * returned as a sheet result.
 */
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public interface IWritableCoordinatesService
    {
        Task<SheetResult<CoordinateInfoResult>> GetWritableCoordinates(
            Document document, string bookName, ReportScope scope);
    }
}
