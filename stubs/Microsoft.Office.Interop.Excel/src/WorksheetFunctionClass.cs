// Stand-in for Excel's worksheet functions (Microsoft.Office.Interop.Excel). Excel is a host
// program and cannot run here; the in-memory model has no calculation engine, so only the
// functions the code calls are answered, from the values the cells hold.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="WorksheetFunction"/>.
    /// </summary>
    public class WorksheetFunctionClass : WorksheetFunction
    {
        /// <summary>
        /// The lowest and highest codes Excel gives its error values (#NULL! to #GETTING_DATA).
        /// </summary>
        private const int FirstErrorCode = -2146826288;
        private const int LastErrorCode = -2146826245;

        /// <inheritdoc />
        public bool IsError(object Arg1)
        {
            object value = Arg1 is Range range ? range.Value2 : Arg1;
            return value is int code && code >= FirstErrorCode && code <= LastErrorCode;
        }
    }
}
