/*
 * Synchronous contract that selects a sheet by name, or a cell on a sheet identified by name or by
 * Guid key.
 */
using System;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface ILocationSelectionClient
{
    void SelectLocation(string sheet);

    void SelectLocation(string sheet, CellAddress address);

    void SelectLocation(Guid sheetKey, CellAddress address);
}
