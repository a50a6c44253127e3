/*
 * Carries a required user name and password into UserCredentialFactory.CreateCredentialAsync.
 */
using System;
using System.Security;

namespace ElvaVio.Connection
{
    public class UserCredentialSource : ICredentialSource
    {
        public string UserName { get; }
        public SecureString Password { get; }
        public UserCredentialSource(string userName, SecureString password)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(userName));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            this.UserName = userName;
            // Stores the caller's SecureString instance itself; UserCredential copies it later
            // when a credential is built.
            this.Password = password;
        }
    }
}
