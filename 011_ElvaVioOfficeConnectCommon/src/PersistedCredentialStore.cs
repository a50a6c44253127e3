namespace ElvaVio.OfficeConnect.Common
{
    using System.Text;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Connection;

    /// <summary>
    /// Keeps one sign-in credential as a single protected blob in the data store. Reads return
    /// null, not an exception, when nothing usable is stored.
    /// </summary>
    public class PersistedCredentialStore : IPersistedCredentialStore
    {
        /// <summary>
        /// The location in the persisted data store where we store the credentials.
        /// </summary>
        private readonly IDataStore credentialStore;

        /// <summary>
        /// The part of the data protection mechanism that we're using in this case is 
        /// the encryption of the data.
        /// </summary>
        private readonly IDataProtection dataProtection;

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistedCredentialStore" /> class.
        /// </summary>
        /// <param name="credentialStore">The data store in which the credentials are persisted.</param>
        /// <param name="dataProtection">The encryptor/decryptor we're going to use when persisting the data.</param>
        public PersistedCredentialStore(IDataStore credentialStore, IDataProtection dataProtection)
        {
            // Both collaborators are required. Without a protector, use the one-argument
            // constructor.
            this.credentialStore = Throw.IfNull(credentialStore, nameof(credentialStore));
            this.dataProtection = Throw.IfNull(dataProtection, nameof(dataProtection));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistedCredentialStore" /> class.
        /// </summary>
        /// <param name="credentialStore">The data store in which the credentials are persisted.</param>
        public PersistedCredentialStore(IDataStore credentialStore)
            : this(credentialStore, new ByteEncoder())
        {
        }

        /// <summary>
        /// Clears the credential store.
        /// </summary>
        public virtual void Clear()
        {
            this.credentialStore.Clear();
        }

        /// <summary>
        /// Gets the credential.
        /// </summary>
        /// <param name="factory">The credential factory to use for creating a new credential instance.</param>
        /// <returns>
        /// The <see cref="ICredential"/> instance.
        /// </returns>
        public ICredential GetCredential(CredentialFactory factory)
        {
            Throw.IfNull(factory, nameof(factory));

            // This can clear the store as a side effect if decryption fails.
            var value = this.GetStoredCredential();

            // An empty or unreadable stored value gives null, so callers must handle a missing
            // credential.
            return string.IsNullOrEmpty(value) ? null : factory.CreateCredential(value);
        }

        /// <summary>
        /// Gets the credential asynchronously.
        /// </summary>
        /// <param name="factory">The credential factory to be used for creating a new credential instance.</param>
        /// <param name="info">
        /// The <see cref="ConnectionInfo"/> instance corresponding to the selected credential type.
        /// </param>
        /// <returns>
        /// A task that represents the asynchronous credential request. The value of the TResult parameter is the 
        /// credential instance for the specified type.
        /// </returns>
        public Task<ICredential> GetCredential(CredentialFactory factory, ConnectionInfo info)
        {
            Throw.IfNull(factory, nameof(factory));
            Throw.IfNull(info, nameof(info));

            var value = this.GetStoredCredential();

            // The read is synchronous and the task is already complete. The connection info is
            // passed on to the factory.
            return Task.FromResult<ICredential>(string.IsNullOrEmpty(value) ? null : factory.CreateCredential(value, info));
        }

        /// <summary>
        /// Stores the credentials in the store.
        /// </summary>
        /// <param name="credential">The credential.</param>
        public void SetCredential(ICredential credential)
        {
            Throw.IfNull(credential, nameof(credential));

            // The factory must be able to rebuild a credential from this persistent string, or
            // later reads will fail.
            var serializedCredential = credential.ToPersistentString();

            this.credentialStore.Store(this.dataProtection.EncryptString(serializedCredential));
        }

        /// <summary>
        /// Gets the stored credential.
        /// If the stored credential is corrupted (encryption 'key' has changed) it will be cleared.
        /// </summary>
        /// <returns>
        /// A string representing the stored credential.
        /// </returns>
        private string GetStoredCredential()
        {
            string value = null;

            try
            {
                // Only CryptographicException is caught. Other failures from the store or the
                // protector reach the caller.
                value = this.dataProtection.DecryptToString(this.credentialStore.Restore());
            }
            catch (System.Security.Cryptography.CryptographicException cryptoException)
            {
                // decryption failed; just clear it, user will have to reenter.                
                Logger.LogException(cryptoException);
                // The unreadable blob is removed so the next read finds an empty store instead of
                // failing again. The user has to sign in again.
                this.credentialStore.Clear();
            }

            return value;
        }

        /// <summary>
        /// This fallback protector is a plain UTF-8 round trip with no key.
        /// </summary>
        private class ByteEncoder : IDataProtection
        {
            public byte[] EncryptString(string value)
            {
                if (value == null)
                {
                    // A null input stays null rather than becoming an empty array.
                    return null;
                }

                return Encoding.UTF8.GetBytes(value);
            }

            public string DecryptToString(byte[] encryptedData)
            {
                if (encryptedData == null || encryptedData.Length == 0)
                {
                    // Null and zero-length data both decode to an empty string, which
                    // GetStoredCredential's caller treats as no credential.
                    return string.Empty;
                }

                return Encoding.UTF8.GetString(encryptedData);
            }
        }
    }
}
