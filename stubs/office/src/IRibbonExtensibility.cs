// Stand-in for the Office shared library's IRibbonExtensibility interface (office.dll, namespace
// Microsoft.Office.Core). An add-in hands an object of this type to Office, which asks it for the
// custom UI XML and then calls the XML's callbacks on it by name.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The object that supplies an add-in's custom UI XML.
    /// </summary>
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// Gets the custom UI XML for the provided ribbon.
        /// </summary>
        /// <param name="RibbonID">The id of the ribbon Office loads, e.g. Microsoft.Excel.Workbook.</param>
        /// <returns>The custom UI XML, or <c>null</c> for none.</returns>
        string GetCustomUI(string RibbonID);
    }
}
