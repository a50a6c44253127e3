namespace ElvaVio.OfficeConnect.Common
{
    using ElvaVio.Connection;
    using System.Threading.Tasks;

    /// <summary>
    /// Both GetCredential overloads return null, not throw, when nothing usable is stored. The
    /// async one still returns a task.
    /// </summary>
    public interface IPersistedCredentialStore
    {
        /// <summary>
        /// Gets a Credential instance of the type of the specified credential factory.
        /// If the credential does not exist, <c>null</c> will be returned.
        /// </summary>
        /// <param name="factory">The credential factory.</param>
        /// <returns>A <see cref="ICredential"/> instance.</returns>
        ICredential GetCredential(CredentialFactory factory);

        /// <summary>
        /// Gets a Credential instance of the type of the specified credential factory.
        /// If the credential does not exist, <c>null</c> will be returned.
        /// </summary>        
        /// <param name="factory">The credential factory.</param>
        /// <param name="info">The connection info.</param>
        /// <returns>A <see cref="ICredential"/> instance.</returns>
        Task<ICredential> GetCredential(CredentialFactory factory, ConnectionInfo info);

        /// <summary>
        /// Sets the credential in the store.
        /// </summary>
        /// <param name="credential">The credential to save.</param>
        void SetCredential(ICredential credential);

        /// <summary>
        /// Clears the credential store.
        /// </summary>
        void Clear();
    }
}
