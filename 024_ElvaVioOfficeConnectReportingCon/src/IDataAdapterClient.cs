using System.Collections.Generic;

using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Interface used by DataAdapters to provide UI and other services to the DataAdapter.
    /// </summary>
    public interface IDataAdapterClient : IConnectionInfoProvider
    {
        /// <summary>
        /// Gets a ICredential.
        /// </summary>
        /// <param name="adapterId">The id of the DataAdapter that is initiating the request for a credential</param>
        /// <param name="preventLoginChange">True to prevent the user from changing their login, otherwise false.</param>
        /// <param name="requireNewCredentials">True if new credentials are required, otherwise false.</param>
        /// <returns>Credential.</returns>
        CredentialResult GetCredential(int adapterId, bool preventLoginChange, bool requireNewCredentials);

        /// <summary>
        /// Notifies the client after a data adapter attempts authentication.
        /// </summary>
        /// <param name="isValid">True if the credential is valid, false otherwise.</param>
        /// <param name="credential">The credential used during authentication.</param>
        void OnAfterAuthentication(bool isValid, ICredential credential);

        /// <summary>
        /// Notifies the client that the users session has expired
        /// </summary>
        void OnSessionExpired();

        /// <summary>
        /// Gets the data adaptor id.
        /// </summary>
        /// <returns>The ID of the data adaptor.</returns>
        int GetDataAdapterId();

        /// <summary>
        /// Sets supported data adaptors.
        /// </summary>
        /// <param name="dataAdapterIds">The supported data adaptor IDs.</param>
        void SetSupportedDataAdapters(IEnumerable<int> dataAdapterIds);

        /// <summary>
        /// Sets the persisted credential store.
        /// </summary>
        /// <param name="store">The persisted credential store.</param>
        void SetPersistedCredentialStore(IPersistedCredentialStore store);

        /// <summary>
        /// Cleans up the client.
        /// </summary>
        void CleanUp();
    }
}
