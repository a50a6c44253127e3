using System;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    /// <summary>
    /// Tells whether the credential in use was found valid.
    /// </summary>
    public class CredentialUpdatedEventArgs : EventArgs
    {
        public CredentialUpdatedEventArgs(bool isValid)
        {
            IsValid = isValid;
        }

        public bool IsValid { get; }
    }
}
