/*
 * Checks a document's report date against a calendar manager. When the date is not valid, it
 * replaces the date in the report definition with the valid report date derived from today. It
 * returns a warning text only when the calendar day itself changes.
 */
using System;
using System.Globalization;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    internal static class CalendarManagerExtensions
    {
        public static string EnsureReportDateIsValid(this CalendarManager calendarManager, Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (calendarManager == null)
            {
                throw new ArgumentNullException("calendarManager");
            }

            // Documents without a report definition have no date to check, so null is returned and
            // nothing changes.
            var definition = document.GetDefinition<ReportDocumentDefinition>();
            if (definition == null)
            {
                return (null);
            }

            if (!calendarManager.IsValidDate(definition.ReportDate))
            {
                // The replacement is chosen from today's date, not from the rejected date.
                DateTime validReportDate = calendarManager.GetValidReportDate(DateTime.Now.Date);
                if (definition.ReportDate != validReportDate.Date)
                {
                    // If the day itself is changed, give the user
                    // a message to warn them about the change
                    string message = null;
                    // A stored value on the same day but carrying a time of day passes the outer
                    // check yet fails this one, so it is replaced silently and the message stays
                    // null.
                    if (definition.ReportDate.Date != validReportDate.Date)
                    {
                        message = String.Format(CultureInfo.CurrentCulture, Resources.InvalidReportDateReplaced,
                            definition.ReportDate.ToShortDateString(), validReportDate.ToShortDateString());
                    }

                    definition.ReportDate = validReportDate;
                    return (message);
                }
            }
            return (null);
        }
    }
}
