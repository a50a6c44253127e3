// Stand-in for the Office shared library's CommandBars interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CommandBarsClass is the
// in-memory implementation.
using System.Collections;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The command bars of an Office host program.
    /// </summary>
    public interface CommandBars : IEnumerable
    {
        /// <summary>
        /// Gets the command bar with the provided name, or at the provided one-based index.
        /// </summary>
        /// <param name="Index">The name or the one-based index of the command bar.</param>
        /// <returns>The command bar.</returns>
        CommandBar this[object Index] { get; }
    }
}
