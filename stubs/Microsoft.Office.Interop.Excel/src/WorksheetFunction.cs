// Stand-in for the WorksheetFunction interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WorksheetFunctionClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The worksheet functions Excel offers to code.
    /// </summary>
    public interface WorksheetFunction
    {
        /// <summary>
        /// Tells whether a value is an error value.
        /// </summary>
        /// <param name="Arg1">A value or a one-cell range.</param>
        /// <returns><c>true</c> for an error value.</returns>
        bool IsError(object Arg1);
    }
}
