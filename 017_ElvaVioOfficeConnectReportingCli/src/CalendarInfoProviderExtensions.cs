/*
 * Checks a document's report date against a calendar and replaces an invalid date with a valid
 * one, returning a user message when the day changed.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public static class CalendarInfoProviderExtensions
    {
        public static async Task<string> EnsureReportDateIsValidAsync(this ICalendarInfoProviderAsync calendarManager, Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (calendarManager == null)
            {
                throw new ArgumentNullException(nameof(calendarManager));
            }

            ReportDocumentDefinition? definition = document.GetDefinition<ReportDocumentDefinition>();

            if (definition == null)
            {
                // A document without a ReportDocumentDefinition is left alone and returns null.
                return null;
            }

            bool isValid = await calendarManager.IsValidDateAsync(definition.ReportDate)
                .ConfigureAwait(false);
            if (!isValid)
            {
                // The replacement is derived from today's date, not from the invalid report date.
                DateTime validDate =
                    await calendarManager.GetValidReportDateAsync(DateTime.Now.Date)
                        .ConfigureAwait(false);
                // The outer check compares the full ReportDate value, while the inner one compares
                // only the dates. A report date on the same day as the valid date but carrying a
                // time part is therefore overwritten silently, and null is returned.
                if (definition.ReportDate != validDate.Date)
                {
                    string msg = null;
                    if (definition.ReportDate.Date != validDate.Date)
                    {
                        msg = string.Format(CultureInfo.CurrentCulture,
                            Resources.InvalidReportDateReplaced, definition.ReportDate.ToShortDateString(),
                            validDate.ToShortDateString());
                    }

                    definition.ReportDate = validDate;

                    return msg;
                }
            }

            return null;
        }
    }
}
