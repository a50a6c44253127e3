using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The row and column ranges to sort, or the ranges that were sorted.
    /// </summary>
    public class RowColumnRangeCollection<T> : Collection<RowColumnRange<T>>
    {
    }
}
