/*
 * Two read contracts: one reads a single cell by address or by row and column, or all values or
 * formulas with no bounds given; the other reads values or formulas within a rectangle bounded by
 * start and end rows and columns.
 */
using ElvaVio.OfficeConnect.Common;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IGridValueProvider
    {
        Task<object> GetValueAsync(CellAddress cellAddress);
        Task<object> GetValueAsync(int row, int column);
        Task<IValuesArray> GetValuesAsync();
        Task<IValuesArray> GetFormulasAsync();
    }

    public interface IRangeValueProvider
    {
        Task<IValuesArray> GetValuesAsync(int rowStart, int columnStart, int rowEnd, int columnEnd);
        Task<IValuesArray> GetFormulasAsync(int rowStart, int columnStart, int rowEnd, int columnEnd);
    }
}
