using System.Security.Cryptography;
using System.Text;
using ElvaVio.Common;
using ElvaVio.Connection;
using Xunit;

namespace ElvaVio.OfficeConnect.Common.Tests
{
    public class PersistedCredentialStoreTests
    {
        /// <summary>
        /// The user name and password of the last log-in are kept protected and read back at the
        /// next; a kept credential that can no longer be decrypted is dropped, so the user logs in
        /// again.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StoredCredential_IsReadBackOrDroppedWhenItCanNoLongerBeDecrypted(bool keyChanged)
        {
            var dataStore = new MemoryDataStore();
            var protection = new TestProtection();
            new PersistedCredentialStore(dataStore, protection).SetCredential(new UserCredential("ann", "secret"));
            protection.KeyChanged = keyChanged;

            var credential = new PersistedCredentialStore(dataStore, protection).GetCredential(new UserCredentialFactory()) as UserCredential;

            if (keyChanged)
            {
                Assert.Null(credential);
                Assert.Null(dataStore.Restore());
            }
            else
            {
                Assert.Equal(("ann", "secret"), (credential.UserName, credential.Password));
                Assert.DoesNotContain("secret", Encoding.UTF8.GetString(dataStore.Restore()));
            }
        }

        private sealed class MemoryDataStore : IDataStore
        {
            private byte[] data;

            public void Store(byte[] data) => this.data = data;

            public byte[] Restore() => this.data;

            public void Clear() => this.data = null;
        }

        /// <summary>
        /// Reverses the bytes; after a key change it can't read what it wrote before.
        /// </summary>
        private sealed class TestProtection : IDataProtection
        {
            public bool KeyChanged { get; set; }

            public byte[] EncryptString(string value)
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                System.Array.Reverse(bytes);
                return bytes;
            }

            public string DecryptToString(byte[] encryptedData)
            {
                if (this.KeyChanged)
                {
                    throw new CryptographicException("The key has changed.");
                }

                var bytes = (byte[])encryptedData.Clone();
                System.Array.Reverse(bytes);
                return Encoding.UTF8.GetString(bytes);
            }
        }
    }
}
