using System.Security.Cryptography;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides an interface for encrypting and decrypting data.
    /// </summary>
    /// <seealso cref="ProtectedData"/>
    /// <seealso cref="DataProtectionScope"/>
    public interface IDataProtection
    {
        /// <summary>
        /// Encrypts the specified string value into an array of bytes.
        /// </summary>
        /// <param name="value">The value to encrypt.</param>
        byte[] EncryptString(string value);

        /// <summary>
        /// Decrypts the encrypted data into a clear-text, <see cref="string"/> object.
        /// </summary>
        /// <param name="encryptedData">The data to decrypt.</param>
        string DecryptToString(byte[] encryptedData);
    }
}
