using System;
using System.Threading.Tasks;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Interface for exchanging token for session token.
    /// </summary>
    public interface ICredentialExchanger
    {
        /// <summary>
        /// Exchanges the tenant's token of the given type for a credential, which the interface
        /// summary calls a session token.
        /// </summary>
        Task<ICredential> GetCredentialAsync(string tokenType, string token);

        /// <summary>
        /// The main API URL to set
        /// </summary>
        /// <param name="uri">The Uri</param>
        void SetRequest(Uri uri);
    }
}
