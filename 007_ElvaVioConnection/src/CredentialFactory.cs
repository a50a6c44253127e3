using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.Connection
{
    /// <summary>
    /// Builds credentials in two ways: asynchronously from a source produced by a sign-in, or from
    /// text stored earlier. The overload taking ConnectionInfo lets a factory use connection
    /// settings, and implementations may ignore it.
    /// </summary>
    public abstract class CredentialFactory
    {
        /// <summary>
        /// Create a credential object from a method code flow result.
        /// </summary>
        /// <param name="credentialSource"><see cref="ICredentialSource"/> returned from the CredentialRetriever.</param>
        /// <returns><see cref="ICredential"/></returns>
        public abstract Task<ICredential> CreateCredentialAsync(ICredentialSource credentialSource);

        /// <summary>
        /// Create a credential object from a previously serialized credential.
        /// </summary>
        /// <param name="credentialContent"><see cref="ICredential"/></param>
        /// <returns><see cref="ICredential"/></returns>
        public abstract ICredential CreateCredential(string credentialContent);

        /// <summary>
        /// Create a credential object from a previously serialized credential.
        /// </summary>
        /// <param name="credentialContent"><see cref="ICredential"/></param>
        /// <param name="info"> <see cref="ConnectionInfo"/></param>
        /// <returns><see cref="ICredential"/></returns>
        public abstract ICredential CreateCredential(string credentialContent, ConnectionInfo info);
    }
}
