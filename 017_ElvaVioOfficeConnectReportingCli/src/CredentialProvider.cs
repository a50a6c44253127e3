/*
 * Obtains a login credential for a data adapter by first trying a persisted credential without any
 * prompt, then falling back to the login client's own credential request. On the persisted path,
 * the connection is replaced if the login provider cannot use it. It is then written onto the
 * credential and made current on the connection info client. On the fallback path, the connection
 * is read back from the connection info client, and the login provider id is saved to shared
 * settings. The flag in the returned CredentialResult is true only when a persisted credential was
 * reused.
 */
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
  public class CredentialProvider : ICredentialProvider
  {
    private readonly ILoginClientFactory loginClientFactory;
    private readonly IConnectionInfoClient connectionInfoClient;
    private readonly IPersistedCredentialStore persistedCredentialStore;
    private readonly ISharedSettingsClient sharedSettingsClient;

    public CredentialProvider(ILoginClientFactory loginClientFactory,
                              IConnectionInfoClient connectionInfoClient,
                              IPersistedCredentialStore persistedCredentialStore,
                              ISharedSettingsClient sharedSettingsClient)
    {
      this.loginClientFactory = Throw.IfNull(loginClientFactory, nameof(loginClientFactory));
      this.connectionInfoClient = Throw.IfNull(connectionInfoClient, nameof(connectionInfoClient));
      this.persistedCredentialStore = Throw.IfNull(persistedCredentialStore, nameof(persistedCredentialStore));
      this.sharedSettingsClient = Throw.IfNull(sharedSettingsClient, nameof(sharedSettingsClient));
    }

    public Task<CredentialResult> GetCredentialAsync(int adapterId, ConnectionInfo connection)
    {
      // The short overload keeps the connection fixed and allows a persisted credential to be
      // reused.
      return GetCredentialAsync(adapterId, connection, true, false);
    }

    public async Task<CredentialResult> GetCredentialAsync(int adapterId, ConnectionInfo connection, bool preventConnectionChange, bool requireNewCredentials)
    {
      Logger.WriteVerbose("Obtaining user credentials...");

      ILoginClient loginClient = loginClientFactory.CreateLoginClient(adapterId, connectionInfoClient, sharedSettingsClient.AllowTenantSelectionAtLogin);

      ConnectionInfo currentConnection = connection;

      // When requireNewCredentials is true, or when the provider has no credential factory, this
      // block is skipped, which forces a new credential request even if a credential is persisted.
      if (loginClient.LoginProvider.CredentialFactory != null && requireNewCredentials is false)
      {
        // try to return persisted credentials without showing UI
        ICredential credential = null;
        if (persistedCredentialStore != null)
        {
          credential = await persistedCredentialStore.GetCredential(loginClient.LoginProvider.CredentialFactory, currentConnection).ConfigureAwait(false);
        }

        if (credential != null)
        {
          // verify that the current connection is supported, if it is not create a new one
          if (!loginClient.LoginProvider.IsConnectionSupported(currentConnection))
          {
            currentConnection = connectionInfoClient.CreateNewConnection();
          }

          credential.UpdateConnectionInfo(currentConnection);

          // The login clients assume that the current connection is set on the connection info client,
          // so it's important to set it here to keep everything in sync.
          connectionInfoClient.SetCurrentConnection(currentConnection);

          return new CredentialResult(credential, true);
        }
        else
        {
          Logger.WriteVerbose("An existing credential wasn't found - displaying credential UI.");
        }
      }

      // if we don't have a valid credential, get a new one
      ICredential newCredential = await loginClient.GetCredential(preventConnectionChange).ConfigureAwait(false);

      if (newCredential != null)
      {
        // The connection is taken from the connection info client rather than from the argument,
        // so the new credential carries whatever connection is current after the request.
        ConnectionInfo conn = connectionInfoClient.GetConnection();
        newCredential.UpdateConnectionInfo(conn);
        // When the connection names no login provider (null or empty), the id of the login
        // provider used for this login is stored instead.
        sharedSettingsClient.LastLoginProviderId = string.IsNullOrEmpty(conn.LoginProviderId) ? loginClient.LoginProvider.Id : conn.LoginProviderId;
        sharedSettingsClient.Save();
      }
      // A null new credential is still wrapped and returned, and no settings are saved.
      return new CredentialResult(newCredential, false);
    }
  }
}
