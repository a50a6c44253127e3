// Stand-in for the Office shared library's CommandBarControls interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CommandBarControlsClass is the
// in-memory implementation.
using System.Collections;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The controls of a command bar; enumerating gives <see cref="CommandBarControl"/> items.
    /// </summary>
    public interface CommandBarControls : IEnumerable
    {
    }
}
