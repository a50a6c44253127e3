/*
 * Supplies a LabelInfoResult, either directly or as an awaitable task.
 */
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public interface IReportLabelInfoProvider
    {
        LabelInfoResult GetLabelInfo();
        Task<LabelInfoResult> GetLabelInfoAsync();
        
    }
}
