/*
 * System labels a report can show, each with an explicit number. Value 10 is skipped between
 * BookName (9) and ReportingDateShort (11).
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    // Constants for different types of supported System Labels
    public enum SystemLabel
    {
        SystemDate = 0,
        SystemTime = 1,
        LastRefreshDate = 2,
        LastRefreshTime = 3,
        ReportingDate = 4,
        CreationDate = 5,
        CreationTime = 6,
        LastModifiedDate = 7,
        LastModifiedTime = 8,
        BookName = 9,
        ReportingDateShort = 11,
        ReportingDateLong = 12,
        Rounding = 13,
        RepeatingReportElement = 14
    }
}
