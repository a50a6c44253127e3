/*
 * Worksheet kinds; ReportingReport is an alias for Reporting's value.
 */
namespace ElvaVio.OfficeConnect.Common
{
    public enum SheetType
    {
        None,
        Reporting,
        Planning,
        HelperSheet,
        Reviewer,
        ReportingReport = Reporting
    }
}
