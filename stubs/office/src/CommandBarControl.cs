// Stand-in for the Office shared library's CommandBarControl interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CommandBarControlClass is the
// in-memory implementation.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// A control on a command bar.
    /// </summary>
    public interface CommandBarControl
    {
        /// <summary>
        /// Gets or sets a value indicating whether the control is enabled.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets the built-in id of the control.
        /// </summary>
        int Id { get; }
    }
}
