// Stand-in for the Office shared library's CommandBar interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CommandBarClass is the
// in-memory implementation.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// A command bar (menu bar or toolbar) of an Office host program.
    /// </summary>
    public interface CommandBar
    {
        /// <summary>
        /// Gets the controls of the bar.
        /// </summary>
        CommandBarControls Controls { get; }

        /// <summary>
        /// Finds the first control on the command bar that matches the provided criteria.
        /// </summary>
        /// <param name="Type">The control type to match.</param>
        /// <param name="Id">The control id to match.</param>
        /// <param name="Tag">The control tag to match.</param>
        /// <param name="Visible"><c>true</c> to match visible controls only.</param>
        /// <param name="Recursive"><c>true</c> to search the pop-up sub bars too.</param>
        /// <returns>The control, or <c>null</c> when none matches.</returns>
        CommandBarControl FindControl([Optional] object Type, [Optional] object Id, [Optional] object Tag, [Optional] object Visible, [Optional] object Recursive);
    }
}
