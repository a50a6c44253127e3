/*
 * Exposes the cell address a result refers to.
 */
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public interface ICellResult
    {
        CellAddress CellAddress { get; }
    }
}
