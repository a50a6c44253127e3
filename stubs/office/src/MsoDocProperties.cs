// Stand-in for the Office shared library's MsoDocProperties enumeration (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this enumeration holds only
// the members the code uses.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The type of a document property value.
    /// </summary>
    public enum MsoDocProperties
    {
        /// <summary>
        /// A string value.
        /// </summary>
        msoPropertyTypeString = 4,

        /// <summary>
        /// A date.
        /// </summary>
        msoPropertyTypeDate = 3,
    }
}
