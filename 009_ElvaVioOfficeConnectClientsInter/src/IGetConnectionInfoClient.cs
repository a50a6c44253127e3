/*
 * Contract for fetching a ConnectionInfo asynchronously; IConnectionInfoClient extends it.
 */
using System.Threading.Tasks;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IGetConnectionInfoClient
{
    Task<ConnectionInfo> GetConnectionInfoAsync();
}
