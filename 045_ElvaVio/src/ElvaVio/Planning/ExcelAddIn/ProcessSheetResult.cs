/*
 * Outcome of processing a sheet: success, failure or cancellation.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    internal enum ProcessSheetResult
    {
        Success,
        Failure,
        Cancelled
    }
}
