using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Thrown when a stored report definition can't be read.
    /// </summary>
    public class ReportDefinitionFormatException : Exception
    {
        public ReportDefinitionFormatException()
            : base(Strings.ReportDefinitionReadExceptionMessage)
        {
        }

        public ReportDefinitionFormatException(Exception innerException)
            : base(Strings.ReportDefinitionReadExceptionMessage, innerException)
        {
        }
    }
}
