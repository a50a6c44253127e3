/*
 * Wraps a value array with read access indexed by row and column.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IValuesArray
    {
        Array Values { get; }
        object this[int row, int column] { get; }
    }
}
