// Stand-in for the ContentControls interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ContentControlsClass is the
// in-memory implementation. Only the members the code calls are declared.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A set of content controls.
    /// </summary>
    public interface ContentControls : IEnumerable
    {
        /// <summary>
        /// Gets the number of content controls.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Adds a content control over a range.
        /// </summary>
        /// <param name="Type">The kind of control.</param>
        /// <param name="Range">The range the control holds.</param>
        /// <returns>The new control.</returns>
        ContentControl Add(WdContentControlType Type, ref object Range);
    }
}
