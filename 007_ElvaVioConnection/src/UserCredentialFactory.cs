/*
 * Builds UserCredential instances, either from a UserCredentialSource or from the persisted XML
 * string that UserCredential.ToPersistentString produces.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Connection
{
    public class UserCredentialFactory : CredentialFactory
    {
        public override Task<ICredential> CreateCredentialAsync(ICredentialSource credentialSource)
        {
            // A source of any other type produces a null credential rather than an exception.
            if (!(credentialSource is UserCredentialSource userCredentialSource))
            {
                return Task.FromResult((ICredential)null);
            }

            // The UserCredential constructor copies the SecureString, so the source keeps
            // ownership of its own instance.
            return Task.FromResult((ICredential)new UserCredential(userCredentialSource.UserName, userCredentialSource.Password));
        }

        public override ICredential CreateCredential(string credentialContent)
        {
            if (string.IsNullOrEmpty(credentialContent))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(credentialContent));
            }

            // An XmlFormatException raised while parsing yields null; any other exception
            // propagates.
            try
            {
                var newCredential = new UserCredential();
                newCredential.FromString(credentialContent);

                return newCredential;
            }
            catch (XmlFormatException)
            {
            }

            return null;
        }

        public override ICredential CreateCredential(string credentialContent, ConnectionInfo info)
        {
            // The connection info is not used; only the content string decides the result.
            return CreateCredential(credentialContent);
        }
    }
}
