using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// The outcome of replacing or removing elements in the part at one location.
    /// </summary>
    public class ReportPartReplaceResult
    {
        public ReportPartReplaceResult(ReplaceResult replaceResult, Location location)
        {
            this.ReplaceResult = replaceResult;
            this.Location = location;
        }

        public ReplaceResult ReplaceResult { get; }

        public Location Location { get; }
    }
}
