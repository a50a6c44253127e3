/*
 * Ties together login, connection info, dialogs and shared settings for the current data adapter.
 * Each call to GetCredential builds a new CredentialProvider that uses the persisted credential
 * store set through SetPersistedCredentialStore, so that setter must run first. A successful
 * authentication saves the credential to the store, and CleanUp clears both the store and the
 * current connection. GetDataAdapterId falls back to the configured default when the connection's
 * adapter is missing or not in the supported set.
 */
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
  /// <summary>
  /// Provides access to the current DataAdapter.
  /// Encapsulates configuration and authentication.
  /// </summary>
  public class DataAdapterClient : IDataAdapterClient, IConnectionInfoProvider, IDataAdapterMessageClient
  {
    /// <summary>
    /// This stays null until SetPersistedCredentialStore is called, and the CredentialProvider
    /// constructor rejects a null store.
    /// </summary>
    private IPersistedCredentialStore persistedCredentialStore;

    private readonly IConnectionInfoClient connectionInfoClient;

    /// <summary>
    /// Null means no restriction has been set, so any adapter id on the connection is accepted.
    /// </summary>
    private IEnumerable<int> dataAdapterIds;
    private readonly ILoginClientFactory loginClientFactory;
    private readonly IDialogClient dialogClient;
    private readonly ISharedSettingsClient sharedSettingsClient;

    public DataAdapterClient(ILoginClientFactory loginClientFactory, IDialogClient dialogClient, IConnectionInfoClient connectionInfoClient, ISharedSettingsClient sharedSettingsClient)
    {
      this.loginClientFactory = Throw.IfNull(loginClientFactory, nameof(loginClientFactory));
      this.dialogClient = Throw.IfNull(dialogClient, nameof(dialogClient));
      this.connectionInfoClient = Throw.IfNull(connectionInfoClient, nameof(connectionInfoClient));
      this.sharedSettingsClient = Throw.IfNull(sharedSettingsClient, nameof(sharedSettingsClient));
    }

    /// <summary>
    /// Get the login credential.
    /// </summary>
    public CredentialResult GetCredential(int adapterId, bool preventLoginChange, bool requireNewCredentials)
    {
      var provider = new CredentialProvider(loginClientFactory,
                                            connectionInfoClient,
                                            persistedCredentialStore,
                                            sharedSettingsClient);

      // This shouldn't be async since it's never called in an async context from the host app
      return provider.GetCredentialAsync(adapterId, connectionInfoClient.GetConnection(), preventLoginChange, requireNewCredentials)
        .GetAwaiter()
        .GetResult();
    }

    public void OnAfterAuthentication(bool isValid, ICredential credential)
    {
      // A failed authentication is ignored; only a valid one requires a non-null credential and
      // stores it.
      if (isValid == true)
      {
        if (credential == null)
        {
          throw new ArgumentNullException(nameof(credential));
        }

        persistedCredentialStore?.SetCredential(credential);
      }
    }

    public void OnSessionExpired()
    {
    }

    public void CleanUp()
    {
      persistedCredentialStore?.Clear();

      connectionInfoClient.SetCurrentConnection(null);
    }

    /// <summary>
    /// Get the connection info.
    /// </summary>
    public ConnectionInfo GetConnectionInfo()
    {
      return connectionInfoClient.GetConnection();
    }

    public int GetDataAdapterId()
    {
      ConnectionInfo connection = GetConnectionInfo();
      // For example, with supported ids {1, 2}, a connection on adapter 3 or one with no adapter
      // id returns ConfigurationInfo's default, while adapter 2 is returned as it is.
      if (connection.DataAdapterId.HasValue && (dataAdapterIds == null || dataAdapterIds.Contains((int)connection.DataAdapterId)))
      {
        return (int)connection.DataAdapterId;
      }

      // The connection has no supported adapter; return the default.
      return ConfigurationInfo.Instance.DataAdapterId;
    }

    public Task HandleMessage(string message)
    {
      // Both message handlers show the dialog synchronously and return an already completed task.
      dialogClient.ShowMessage(message);
      return Task.CompletedTask;
    }

    public Task HandleErrorMessage(string message)
    {
      dialogClient.ShowError(message);
      return Task.CompletedTask;
    }

    public void SetSupportedDataAdapters(IEnumerable<int> dataAdapterIds)
    {
      if (dataAdapterIds == null)
      {
        throw new ArgumentNullException(nameof(dataAdapterIds));
      }
      // Copying into a HashSet keeps later changes to the caller's sequence out and turns the
      // Contains check in GetDataAdapterId into a set lookup.
      this.dataAdapterIds = new HashSet<int>(dataAdapterIds);
    }

    public void SetPersistedCredentialStore(IPersistedCredentialStore store)
    {
      persistedCredentialStore = Throw.IfNull(store, nameof(store));
    }
  }
}
