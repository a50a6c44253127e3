/*
 * Derives a title string and an integer index from a generic keyed progress status, and exposes a
 * read-only ReadOnEveryUpdate flag.
 */
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IKeyedDetailedProgressStatusInfoProvider
{
    bool ReadOnEveryUpdate { get; }

    string GetTitle<T>(KeyedDetailedProgressStatus<T> status);

    int GetIndex<T>(KeyedDetailedProgressStatus<T> status);
}
