// Stand-in for the Office shared library's CustomXMLPart interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CustomXMLPartClass is the
// in-memory implementation.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// A custom XML part stored in a document.
    /// </summary>
    public interface CustomXMLPart
    {
        /// <summary>
        /// Gets the id of the part.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the XML of the part.
        /// </summary>
        string XML { get; }

        /// <summary>
        /// Loads the part's XML from a file.
        /// </summary>
        /// <param name="FilePath">The path of the file.</param>
        /// <returns><c>true</c> when the file was loaded.</returns>
        bool Load(string FilePath);

        /// <summary>
        /// Deletes the part from its document.
        /// </summary>
        void Delete();
    }
}
