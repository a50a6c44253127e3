/*
 * Holds a user name and a password, keeping the password in a SecureString and exposing it as
 * plain text only through Password. The credential is persisted as a "userCredential" XML element
 * whose attributes are written only when non-empty, and FromString reads that same form back.
 * ToJson writes both values, including the plain-text password. Two credentials count as the same
 * user when both are UserCredentials whose names match ignoring case.
 */
using System;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Connection
{
    /// <summary>
    /// Represents a user credential for a connection.
    /// </summary>
    public sealed class UserCredential : ICredential
    {
        #region Attribute and element names

        public const string XmlElementName = "userCredential";
        public const string UserNameAttributeName = "userName";
        public const string PasswordAttributeName = "password";

        #endregion Attribute and element names

        /// <summary>
        /// Gets the default timeout.
        /// </summary>
        public TimeSpan Timeout { get; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password => this.SecurePassword?.ConvertToUnsecureString();

        /// <summary>
        /// This is null after the parameterless constructor runs, or when the parsed XML has no
        /// password attribute. In that case Password returns null.
        /// </summary>
        private System.Security.SecureString SecurePassword { get; set; }

        /// <summary>
        /// Gets the user id.
        /// </summary>
        public string UserIdentifier => this.UserName;

        public UserCredential()
        { }

        public UserCredential(string userName, System.Security.SecureString securePassword)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", UserNameAttributeName);
            }

            if (securePassword == null)
            {
                throw new ArgumentNullException("securePassword");
            }

            this.UserName = userName;
            // Stores a copy of the caller's SecureString, so disposing the original does not clear
            // this credential.
            this.SecurePassword = securePassword.Copy();
        }

        public UserCredential(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", UserNameAttributeName);
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Value can't be null or empty.", PasswordAttributeName);
            }

            this.UserName = userName;
            this.SecurePassword = password.ConvertToSecureString();
        }

        public string ToPersistentString()
        {
            var root = new XElement(XmlElementName);

            if (!string.IsNullOrEmpty(this.UserName))
            {
                root.SetAttributeValue(UserNameAttributeName, this.UserName);
            }

            // Reading Password converts the secure value back into a plain string for the
            // attribute.
            if (!string.IsNullOrEmpty(this.Password))
            {
                root.SetAttributeValue(PasswordAttributeName, this.Password);
            }

            return root.ToString();
        }

        public void FromString(string credential)
        {
            if (string.IsNullOrEmpty(credential))
            {
                return;
            }

            // Malformed XML makes XElement.Parse throw an XmlException. A null or empty input
            // returns early and leaves the current values unchanged.
            XElement root = XElement.Parse(credential);

            this.UserName = root?.GetAttributeValue(UserNameAttributeName);
            string decodedPassword = root?.GetAttributeValue(PasswordAttributeName);
            // A missing password attribute leaves SecurePassword null, so IsValid then returns
            // false.
            this.SecurePassword = decodedPassword?.ConvertToSecureString();
        }

        public string ToJson()
        {
            // Null values are written as JSON nulls, and the password appears in plain text.
            var json = new JsonObject
            {
                { UserNameAttributeName, this.UserName },
                { PasswordAttributeName, this.Password }
            };
            return json.ToJsonString();
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Password);
        }

        public bool UserEquals(ICredential credential)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            var userCredential = credential as UserCredential;
            // A credential of any other type, or one with a null user name, never counts as the
            // same user.
            return userCredential != null && userCredential.UserName != null && userCredential.UserName.Equals(this.UserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A user credential has nothing to add to the connection info, so this method does
        /// nothing.
        /// </summary>
        public void UpdateConnectionInfo(ConnectionInfo info)
        {
        }
    }
}
