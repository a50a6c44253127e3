// Stand-in for the Office shared library's CustomXMLSchemaCollection interface (office.dll,
// namespace Microsoft.Office.Core). The Office host programs cannot run here; the in-memory parts
// are not validated, so the collection declares no members.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The XML schemas that the custom XML parts of a document are validated against.
    /// </summary>
    public interface CustomXMLSchemaCollection
    {
    }
}
