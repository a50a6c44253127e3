// Stand-in for the MsoCustomXMLNodeType enumeration of the Office shared library (office.dll,
// namespace Microsoft.Office.Core). The Office host programs cannot run here; this enumeration
// holds only the members the code uses.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The kind of a node of a custom XML part.
    /// </summary>
    public enum MsoCustomXMLNodeType
    {
        /// <summary>
        /// An element.
        /// </summary>
        msoCustomXMLNodeElement = 1,

        /// <summary>
        /// An attribute.
        /// </summary>
        msoCustomXMLNodeAttribute = 2,

        /// <summary>
        /// A text node.
        /// </summary>
        msoCustomXMLNodeText = 3,
    }
}
