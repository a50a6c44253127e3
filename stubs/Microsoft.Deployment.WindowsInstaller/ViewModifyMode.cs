// Stand-in for the Windows Installer view modify modes of Microsoft.Deployment.WindowsInstaller
// (the real ones exist only inside msiexec); only the mode the custom actions use.
namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// How <see cref="View.Modify"/> changes the view's table.
    /// </summary>
    public enum ViewModifyMode
    {
        /// <summary>
        /// Adds the record as a row that lives only as long as the session.
        /// </summary>
        InsertTemporary,
    }
}
