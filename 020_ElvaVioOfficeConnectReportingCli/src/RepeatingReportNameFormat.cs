namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// How the sheets of repeating reports are named: the sheet name (S) and the element name (E)
    /// joined by a delimiter, in the chosen order.
    /// </summary>
    public class RepeatingReportNameFormat
    {
        public RepeatingReportNameFormat(bool elementNameFirst, string delimiter)
        {
            ElementNameFirst = elementNameFirst;
            Delimiter = delimiter ?? string.Empty;
        }

        public bool ElementNameFirst { get; }

        public string Delimiter { get; }

        /// <summary>
        /// The format string, for example "S-E" or "E - S".
        /// </summary>
        public string ReportNameFormat => ElementNameFirst ? "E" + Delimiter + "S" : "S" + Delimiter + "E";
    }
}
