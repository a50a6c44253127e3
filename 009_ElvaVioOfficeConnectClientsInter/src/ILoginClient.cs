/*
 * Exposes a LoginProvider and asynchronously returns an ICredential, taking a preventLoginChange
 * flag on each request.
 */
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface ILoginClient
{
    LoginProvider LoginProvider { get; }

    Task<ICredential> GetCredential(bool preventLoginChange);
}
