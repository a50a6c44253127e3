namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    // This /static/ class contains version number info for the Excel report. Values are defined below
    // This version number is persisted in the workbook for each grid and the workspace
    // panel. Version number is a float + TWO integers. As we discovered this is a pretty poor
    // representation of changes -- only use this as a general reference guide to high level
    // version information
    public static class ReportDocumentVersion
    {
        // WHEN Reporting Excel is released -- tag the version number update below with the
        // release no
        public const int LatestVersion = 26;

        // Change this version number whenever there is a requirement to keep
        // compatibility but upgrade reports. Changes here will typically be minor or backward
        // compatible. Note that this one should ALWAYS reset to 0 when you change the above major
        // version number
        public const int LatestRevision = 1;

        // This version when changed signifies that this version of the reporting add-in won't be
        // able to load this report
        public const int MinimumSupportedVersion = 23;
    }
}
