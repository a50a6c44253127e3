/*
 * Task-returning version of ILocationSelectionClient, with the same three overloads: sheet name,
 * sheet name plus cell, or sheet Guid plus cell.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface ILocationSelectionClientAsync
{
    Task SelectLocationAsync(string sheet);

    Task SelectLocationAsync(string sheet, CellAddress address);

    Task SelectLocationAsync(Guid sheetKey, CellAddress address);
}
