/*
 * Asynchronously supplies a sheet looked up by its Guid identifier.
 */
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.DocumentModel;

public interface ISheetProvider
{
    Task<Sheet> GetSheetAsync(Guid id);
}
