// Stand-in for the Office shared library's DocumentProperty interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; DocumentPropertyClass is the
// in-memory implementation.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// A single built-in or custom property of a document.
    /// </summary>
    public interface DocumentProperty
    {
        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Removes the property from the collection that holds it.
        /// </summary>
        void Delete();
    }
}
