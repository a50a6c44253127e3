using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    /// <summary>
    /// A credential handed back by a credential provider, and whether it came from the persisted
    /// store rather than from the user.
    /// </summary>
    public class CredentialResult
    {
        public CredentialResult(ICredential credential, bool fromPersistentStore)
        {
            Credential = credential;
            FromPersistentStore = fromPersistentStore;
        }

        public ICredential Credential { get; }

        public bool FromPersistentStore { get; }
    }
}
