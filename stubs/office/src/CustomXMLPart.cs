// Stand-in for the Office shared library's CustomXMLPart interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CustomXMLPartClass is the
// in-memory implementation.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// A custom XML part stored in a document.
    /// </summary>
    public interface CustomXMLPart : _CustomXMLPart
    {
    }
}
