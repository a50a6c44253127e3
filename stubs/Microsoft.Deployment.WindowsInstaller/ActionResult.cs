// Stand-in for the Windows Installer custom action result of Microsoft.Deployment.WindowsInstaller
// (the real one exists only inside msiexec); only the values the custom actions return.
namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// What a custom action reports back to the installer.
    /// </summary>
    public enum ActionResult
    {
        Success,
        Failure,
    }
}
