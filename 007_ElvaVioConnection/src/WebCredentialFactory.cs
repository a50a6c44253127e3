/*
 * Base class for credential factories that keep a login URL.
 */
using System;

namespace ElvaVio.Connection
{
    public abstract class WebCredentialFactory : CredentialFactory
    {
        /// <summary>
        /// Gets the login URL.
        /// </summary>
        public Uri LoginUrl { get; protected set; }

        /// <summary>
        /// LoginUrl stays null until a derived class sets it.
        /// </summary>
        protected WebCredentialFactory()
        {
        }

        protected WebCredentialFactory(Uri loginUrl)
        {
            this.LoginUrl = loginUrl ?? throw new ArgumentNullException(nameof(loginUrl));
        }
    }
}
