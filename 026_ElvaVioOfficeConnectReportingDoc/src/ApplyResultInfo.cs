/*
 * Carries one applied location, the report criteria written to it, and an optional group name.
 */
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ApplyResultInfo
    {
        public string GroupName { get; set; }
        public Location Location { get; set; }
        public ReportCriteria Criteria { get; set; }
    }
}
