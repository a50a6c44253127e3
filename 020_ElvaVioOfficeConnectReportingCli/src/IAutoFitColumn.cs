/*
 * Declares two asynchronous operations that auto-fit a set of columns, each taking the columns as
 * a sequence of indexes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IAutoFitColumn
    {
        // Columns should be 0-index based
        Task AutoFitColumnWidthsAsync(IEnumerable<int> columns);
        Task AutoFitColumnsAsync(IEnumerable<int> columns);
    }
}
