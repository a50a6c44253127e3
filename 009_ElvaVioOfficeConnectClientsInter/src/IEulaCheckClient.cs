/*
 * Contract exposing a read-only flag that reports whether the EULA is accepted.
 */
namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IEulaCheckClient
{
    bool IsEulaAccepted { get; }
}
