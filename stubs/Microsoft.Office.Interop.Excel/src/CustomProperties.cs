// Stand-in for the CustomProperties interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here;
// CustomPropertiesClass is the in-memory implementation.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The custom properties of a worksheet.
    /// </summary>
    public interface CustomProperties : IEnumerable
    {
        /// <summary>
        /// Adds a custom property.
        /// </summary>
        /// <param name="Name">The name of the property.</param>
        /// <param name="Value">The value of the property.</param>
        /// <returns>The new property.</returns>
        CustomProperty Add(string Name, object Value);
    }
}
