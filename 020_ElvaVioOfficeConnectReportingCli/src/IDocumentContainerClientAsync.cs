/*
 * Declares awaitable container operations: identity, async location manager, getting, setting and
 * removing the document id, storing a version, reading the name and testing for a reporting
 * workbook.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IDocumentContainerClientAsync
    {
        Identity Identity { get; }
        ILocationManagerAsync LocationManagerAsync { get; }

        Task<Guid> GetDocumentIdAsync();

        Task SetDocumentIdAsync(Guid value);
        Task RemoveDocumentIdAsync();

        Task StoreVersionAsync();

        Task<string> GetNameAsync();

        Task<bool> IsReportingWorkbookAsync();
    }
}
