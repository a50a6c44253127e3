// Stand-in for the Office shared library's _CustomXMLPart interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CustomXMLPartClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// A custom XML part of a document.
    /// </summary>
    public interface _CustomXMLPart
    {
        /// <summary>
        /// Gets the id of the part, a GUID in braces.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the XML of the part.
        /// </summary>
        string XML { get; }

        /// <summary>
        /// Gets the root element of the part, or <c>null</c> when the part holds no XML yet.
        /// </summary>
        CustomXMLNode DocumentElement { get; }

        /// <summary>
        /// Gets the host application of the document.
        /// </summary>
        dynamic Application { get; }

        /// <summary>
        /// Replaces the XML of the part with the contents of a file.
        /// </summary>
        /// <param name="FilePath">The path of the file.</param>
        /// <returns><c>true</c>.</returns>
        bool Load(string FilePath);

        /// <summary>
        /// Removes the part from its document.
        /// </summary>
        void Delete();

        /// <summary>
        /// Gets the first node that an XPath expression selects.
        /// </summary>
        /// <param name="XPath">The XPath expression.</param>
        /// <returns>The node, or <c>null</c> when none is selected.</returns>
        CustomXMLNode SelectSingleNode(string XPath);

        /// <summary>
        /// Gets the nodes that an XPath expression selects.
        /// </summary>
        /// <param name="XPath">The XPath expression.</param>
        /// <returns>The nodes, maybe none.</returns>
        CustomXMLNodes SelectNodes(string XPath);
    }
}
