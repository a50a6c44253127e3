/*
 * Contract that obtains a credential for an adapter and connection. The longer overload lets the
 * caller prevent connection changes and demand fresh credentials.
 */
using System.Threading.Tasks;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICredentialProvider
    {
        Task<CredentialResult> GetCredentialAsync(int adapterId, ConnectionInfo connection);

        Task<CredentialResult> GetCredentialAsync(int adapterId, ConnectionInfo connection, bool preventConnectionChange, bool requireNewCredentials);
    }
}
