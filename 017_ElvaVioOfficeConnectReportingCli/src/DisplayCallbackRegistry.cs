/*
 * Registers bool-returning display callbacks under their Id, so a callback registered later with
 * an already-used id is rejected.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class DisplayCallbackRegistry<T> : DictionaryItemRegistry<string, DisplayCallback<bool>>
    {
        protected override string GetKeyForItem(DisplayCallback<bool> item)
        {
            // A null item is rejected here, before any key is read.
            Throw.IfNull(item, nameof(item));

            return item.Id;
        }
    }
}
