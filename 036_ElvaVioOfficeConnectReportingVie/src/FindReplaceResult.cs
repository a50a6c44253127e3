/*
 * Immutable pair of a find/replace result view and its summary text, both set once by the
 * constructor.
 */
using System.Data;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class FindReplaceResult
    {
        public DataView Result { get; }

        public string Summary { get; }

        public FindReplaceResult(DataView result, string summary)
        {
            Result = result;
            Summary = summary;
        }
    }
}
