/*
 * Reads a rectangular worksheet block, given by its first and last row and column, and wraps
 * either its Value2 values or its formulas in a ValuesArray. The read runs synchronously on the
 * calling thread, and Task.FromResult only hands back the finished result as a completed task.
 */
using System.Threading.Tasks;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal class RangeValueProvider : IRangeValueProvider
    {
        private readonly Worksheet sheet;

        public RangeValueProvider(Worksheet sheet)
        {
            this.sheet = ElvaVio.Common.Throw.IfNull(sheet, nameof(sheet));
        }

        public Task<IValuesArray> GetValuesAsync(int rowStart, int columnStart, int rowEnd, int columnEnd)
        {
            var range = sheet.GetRange(rowStart, columnStart, rowEnd, columnEnd);
            return Task.FromResult<IValuesArray>(new ValuesArray(range.Value2));
        }

        public Task<IValuesArray> GetFormulasAsync(int rowStart, int columnStart, int rowEnd, int columnEnd)
        {
            var range = sheet.GetRange(rowStart, columnStart, rowEnd, columnEnd);
            return Task.FromResult<IValuesArray>(new ValuesArray(range.Formula));
        }
    }
}
