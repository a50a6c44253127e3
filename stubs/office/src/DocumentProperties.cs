// Stand-in for the Office shared library's DocumentProperties interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; DocumentPropertiesClass is the
// in-memory implementation.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The collection of the document properties of a document.
    /// </summary>
    public interface DocumentProperties : IEnumerable
    {
        /// <summary>
        /// Adds a property to the collection.
        /// </summary>
        /// <param name="Name">The name of the property.</param>
        /// <param name="LinkToContent">Whether the property is linked to the content of the document.</param>
        /// <param name="Type">The <see cref="MsoDocProperties"/> type of the value.</param>
        /// <param name="Value">The value of the property.</param>
        /// <param name="LinkSource">The source of a linked property.</param>
        /// <returns>The new property.</returns>
        DocumentProperty Add(string Name, bool LinkToContent, [Optional] object Type, [Optional] object Value, [Optional] object LinkSource);

        /// <summary>
        /// Gets a property by its name or its one-based number; a property the document does not
        /// have fails as it does in Office.
        /// </summary>
        /// <param name="Index">The name or number.</param>
        DocumentProperty this[object Index] { get; }

        /// <summary>
        /// Gets the number of properties in the collection.
        /// </summary>
        int Count { get; }
    }
}
