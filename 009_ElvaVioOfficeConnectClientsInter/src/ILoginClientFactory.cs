/*
 * Builds an ILoginClient from an adapter id, a connection client and a selection flag.
 */
namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface ILoginClientFactory
{
    ILoginClient CreateLoginClient(int adapterId, IConnectionInfoClient connectionInfoClient, bool allowConnectionSelection);
}
