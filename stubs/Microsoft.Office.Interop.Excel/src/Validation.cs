// Stand-in for the Validation interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; ValidationClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The data validation of the cells of a range.
    /// </summary>
    public interface Validation
    {
        /// <summary>
        /// Removes the data validation.
        /// </summary>
        void Delete();
    }
}
