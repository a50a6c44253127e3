/*
 * Adds blocking members to the async container contract: host window and handle, full name,
 * document id access, reporting-workbook check, version storing and location manager.
 */
using System;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IDocumentContainerClient : IDocumentContainerClientAsync
    {
        object TopLevelWindow { get; }
        IntPtr WindowHandle { get; }

        string FullName { get; }

        Guid GetDocumentId();
        void SetDocumentId(Guid value);

        bool IsReportingWorkbook { get; }

        void StoreVersion();
        ILocationManager LocationManager { get; }
    }
}
