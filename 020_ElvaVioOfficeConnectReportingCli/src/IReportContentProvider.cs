using ElvaVio.OfficeConnect.Reporting.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// This interface is used to update the report contents view.
    /// </summary>
    public interface IReportContentProvider
    {
        /// <summary>
        /// Gets the content sections shown in the report contents view.
        /// </summary>
        Task<IEnumerable<ReportContentSection>> GetReportContentSections();
        /// <summary>
        /// Deletes the items and returns any resulting messages.
        /// </summary>
        Task<IEnumerable<ReportMessage>> Delete(IEnumerable<ReportContentItem> items);
    }
}
