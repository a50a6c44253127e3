// Stand-in for the Windows Installer error of Microsoft.Deployment.WindowsInstaller (the real one
// exists only inside msiexec).
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Thrown when the installer database refuses a query or an operation.
    /// </summary>
    [Serializable]
    public class InstallerException : Exception
    {
        public InstallerException(string message)
            : base(message)
        {
        }
    }
}
