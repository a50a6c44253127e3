using System.Security.Cryptography;
using System.Text;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Encrypts and decrypts data for the current user with the Windows data protection API.
    /// </summary>
    /// <seealso cref="ProtectedData"/>
    public class DataProtection : IDataProtection
    {
        /// <summary>
        /// Encrypts the specified string value into an array of bytes.
        /// </summary>
        /// <param name="value">The value to encrypt.</param>
        /// <returns>The encrypted data, or null when <paramref name="value"/> is null.</returns>
        public byte[] EncryptString(string value)
        {
            if (value == null)
            {
                return null;
            }

            return Protect(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Decrypts the encrypted data into a clear-text, <see cref="string"/> object.
        /// </summary>
        /// <param name="encryptedData">The data to decrypt.</param>
        /// <returns>The decrypted text, or null when there is no data.</returns>
        /// <exception cref="CryptographicException">The data could not be decrypted.</exception>
        public string DecryptToString(byte[] encryptedData)
        {
            if (encryptedData == null || encryptedData.Length == 0)
            {
                return null;
            }

            return Encoding.UTF8.GetString(ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Encrypts the specified data for the current user.
        /// </summary>
        /// <param name="data">The data to encrypt.</param>
        /// <returns>The encrypted data.</returns>
        public static byte[] Protect(byte[] data)
        {
            return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Decrypts data that <see cref="Protect"/> encrypted for the current user.
        /// </summary>
        /// <param name="data">The encrypted data.</param>
        /// <returns>The decrypted data, or null when the data could not be decrypted.</returns>
        public static byte[] Unprotect(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
