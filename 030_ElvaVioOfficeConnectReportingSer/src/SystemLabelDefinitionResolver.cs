/*
 * Turns system label definitions into display strings: the current date or time, the workbook's
 * created, modified and last-refresh stamps, the workbook name, a rounding unit label, or the
 * report date in three formats. The constructor captures every input once. Resolve casts each
 * definition, skips nulls and adds one value per definition through ResolveSystemVariable.
 * ResolveAsync only wraps that synchronous result in a completed task. A date equal to
 * DateTime.MinValue or DateTime.MaxValue, or a label the switch doesn't handle, resolves to an
 * empty string rather than failing.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common = ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Resolves system label definition values.
    /// </summary>
    public class SystemLabelDefinitionResolver : ILabelDefinitionResolver
    {
        /// <summary>
        /// Supplies the created and modified stamps and the name used for the book-name label; it
        /// is the only constructor argument checked for null.
        /// </summary>
        private readonly WorkbookRuntimeInfo workbookRuntimeInfo;
        private readonly Rounding rounding;
        private readonly DateTime reportDate;
        private readonly DateTime lastRefreshDate;
        /// <summary>
        /// Supplies only the short date and time patterns. Every date and time label reads these
        /// patterns directly, so this must be non-null whenever such a label is resolved.
        /// </summary>
        private readonly DateTimeFormatInfo dateTimeFormatInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workbookRuntimeInfo">The workbook runtime info.</param>
        /// <param name="reportDate">The report date.</param>
        /// <param name="rounding">The rounding.</param>
        /// <param name="lastRefreshDate">The last refresh date.</param>
        /// <param name="dateTimeFormatInfo">The user's date time format</param>
        public SystemLabelDefinitionResolver(WorkbookRuntimeInfo workbookRuntimeInfo, DateTime reportDate, Rounding rounding,
            DateTime lastRefreshDate, DateTimeFormatInfo dateTimeFormatInfo)
        {
            this.workbookRuntimeInfo = workbookRuntimeInfo ?? throw new ArgumentNullException(nameof(workbookRuntimeInfo));
            this.reportDate = reportDate;
            this.rounding = rounding;
            this.lastRefreshDate = lastRefreshDate;
            this.dateTimeFormatInfo = dateTimeFormatInfo;
        }

        /// <inheritdoc />
        public Task<ResolvedLabelDefinitionResult> ResolveAsync(IEnumerable<ElvaVio.Reporting.Common.LabelDefinition> labelDefinitions)
        {
            // No asynchronous work is done, so callers get an already completed task.
            return Task.FromResult(this.Resolve(labelDefinitions));
        }

        /// <summary>
        /// Resolves the given label definitions.
        /// </summary>
        /// <param name="labelDefinitions">The label definitions.</param>
        /// <returns></returns>
        public ResolvedLabelDefinitionResult Resolve(IEnumerable<ElvaVio.Reporting.Common.LabelDefinition> labelDefinitions)
        {
            if (labelDefinitions == null)
            {
                throw new ArgumentNullException(nameof(labelDefinitions));
            }

            var result = new ResolvedLabelDefinitionResult();
            // Cast is lazy, so an element that isn't a SystemLabelDefinition throws
            // InvalidCastException inside the loop, after earlier values were added. Null elements
            // pass through Cast and are skipped below.
            var systemLabelDefinitions = labelDefinitions.Cast<SystemLabelDefinition>();
            foreach (var systemLabelDefinition in systemLabelDefinitions)
            {
                if (systemLabelDefinition != null)
                {
                    // Passes the field, so the method's parameter of the same name always carries
                    // the constructor value.
                    var value = ResolveSystemVariable(systemLabelDefinition, lastRefreshDate);
                    result.AddLabelDefinitionValue(systemLabelDefinition, value);
                }
            }

            return result;
        }

        private string ResolveSystemVariable(SystemLabelDefinition systemLabelDefinition, DateTime lastRefreshDate)
        {
            // Stays empty for labels the switch doesn't list and for dates that fail their range
            // checks.
            var result = string.Empty;
            // A missing modified stamp becomes MinValue, which fails the exclusive range checks
            // below, so both modified labels resolve to empty.
            var lastModifiedDate = workbookRuntimeInfo.ModifiedDate.HasValue ? workbookRuntimeInfo.ModifiedDate.Value : DateTime.MinValue;
            switch (systemLabelDefinition.Label)
            {
                // Today
                case SystemLabel.SystemDate:
                    // Uses the clock at resolve time, not the report date. The pattern comes from
                    // dateTimeFormatInfo, but the date separator in the pattern is rendered with
                    // CurrentCulture's separator.
                    result = DateTime.Now.ToString(dateTimeFormatInfo.ShortDatePattern, CultureInfo.CurrentCulture);
                    break;

                // Time
                case SystemLabel.SystemTime:
                    result = DateTime.Now.ToString(dateTimeFormatInfo.ShortTimePattern, CultureInfo.CurrentCulture);
                    break;

                // Created Date
                case SystemLabel.CreationDate:
                    // Make sure the created date is valid.
                    if ((workbookRuntimeInfo.CreatedDate > DateTime.MinValue) &&
                        (workbookRuntimeInfo.CreatedDate < DateTime.MaxValue))
                    {
                        // ToLocalTime leaves a Local value unchanged and treats an Unspecified
                        // value as UTC, so the shown day can shift depending on how the stamp was
                        // stored.
                        result = workbookRuntimeInfo.CreatedDate.ToLocalTime().ToString(dateTimeFormatInfo.ShortDatePattern, CultureInfo.CurrentCulture);
                    }
                    break;

                // Created Time
                case SystemLabel.CreationTime:
                    // Make sure the created date is valid.
                    if ((workbookRuntimeInfo.CreatedDate > DateTime.MinValue) &&
                        (workbookRuntimeInfo.CreatedDate < DateTime.MaxValue))
                    {
                        result = workbookRuntimeInfo.CreatedDate.ToLocalTime().ToString(dateTimeFormatInfo.ShortTimePattern, CultureInfo.CurrentCulture);
                    }
                    break;

                // Last Modified Date
                case SystemLabel.LastModifiedDate:
                    // Make sure the last modified date is valid.
                    if ((lastModifiedDate > DateTime.MinValue) &&
                        (lastModifiedDate < DateTime.MaxValue))
                    {
                        result = lastModifiedDate.ToLocalTime().ToString(dateTimeFormatInfo.ShortDatePattern, CultureInfo.CurrentCulture);
                    }

                    break;

                // Last Modified Time
                case SystemLabel.LastModifiedTime:
                    // Make sure the last modified date is valid.
                    if ((lastModifiedDate > DateTime.MinValue) &&
                        (lastModifiedDate < DateTime.MaxValue))
                    {
                        result = lastModifiedDate.ToLocalTime().ToString(dateTimeFormatInfo.ShortTimePattern, CultureInfo.CurrentCulture);
                    }
                    break;

                // Last Refreshed Date
                case SystemLabel.LastRefreshDate:
                    // Make sure the last refreshed date is valid.
                    if ((lastRefreshDate.Date > DateTime.MinValue) &&
                        (lastRefreshDate.Date < DateTime.MaxValue))
                    {
                        // The check above compares only the date part, while the time label checks
                        // the full value. For example, a refresh stamp at 10:00 on
                        // DateTime.MinValue's day fails here but passes the time label's check.
                        result = lastRefreshDate.ToLocalTime().ToString(dateTimeFormatInfo.ShortDatePattern, CultureInfo.CurrentCulture);
                    }
                    break;

                // Last Refreshed Time
                case SystemLabel.LastRefreshTime:
                    // Make sure the last refreshed date is valid.
                    if ((lastRefreshDate > DateTime.MinValue) &&
                        (lastRefreshDate < DateTime.MaxValue))
                    {
                        result = lastRefreshDate.ToLocalTime().ToString(dateTimeFormatInfo.ShortTimePattern, CultureInfo.CurrentCulture);
                    }
                    break;

                // File Name
                case SystemLabel.BookName:
                    // Strips the folder and extension, so a name such as "C:\Reports\Budget.xlsx"
                    // yields "Budget".
                    result = Path.GetFileNameWithoutExtension(workbookRuntimeInfo.Name);
                    break;

                // Rounding
                case SystemLabel.Rounding:
                    // Maps the rounding unit to its label string from Strings, for example
                    // Thousands gives ThousandsLabel.
                    switch (rounding)
                    {
                        case Rounding.Exact:
                            result = Reporting.Common.Strings.OnesLabel;
                            break;

                        case Rounding.Hundreds:
                            result = Reporting.Common.Strings.HundredsLabel;
                            break;

                        case Rounding.Thousands:
                            result = Reporting.Common.Strings.ThousandsLabel;
                            break;

                        case Rounding.TenThousands:
                            result = Reporting.Common.Strings.TenThousandsLabel;
                            break;

                        case Rounding.HundredThousands:
                            result = Reporting.Common.Strings.HundredThousandsLabel;
                            break;

                        case Rounding.Millions:
                            result = Reporting.Common.Strings.MillionsLabel;
                            break;

                        case Rounding.TenMillions:
                            result = Reporting.Common.Strings.TenMillionsLabel;
                            break;

                        case Rounding.HundredMillions:
                            result = Reporting.Common.Strings.HundredMillionsLabel;
                            break;

                        case Rounding.Billions:
                            result = Reporting.Common.Strings.BillionsLabel;
                            break;

                        default:
                            // An unlisted rounding value is logged and resolves to empty instead
                            // of throwing.
                            Logger.WriteError("Can't resolve rounding system label.");
                            result = string.Empty;
                            break;
                    }
                    break;

                // Report Date
                case SystemLabel.ReportingDate:
                    if ((reportDate > DateTime.MinValue) &&
                        (reportDate < DateTime.MaxValue))
                    {
                        // Unlike the workbook stamps, the report date isn't converted with
                        // ToLocalTime; .Date drops any time of day before formatting.
                        result = reportDate.Date.ToString(dateTimeFormatInfo.ShortDatePattern, CultureInfo.CurrentCulture);
                    }
                    break;

                // Report Month
                case SystemLabel.ReportingDateShort:
                    if ((reportDate > DateTime.MinValue) &&
                        (reportDate < DateTime.MaxValue))
                    {
                        // Ignores dateTimeFormatInfo. The fixed pattern gives the full month name
                        // from CurrentCulture followed by a four-digit year.
                        result = reportDate.ToString("MMMM yyyy", CultureInfo.CurrentCulture);
                    }
                    break;

                // Report Day
                case SystemLabel.ReportingDateLong:
                    if ((reportDate > DateTime.MinValue) &&
                        (reportDate < DateTime.MaxValue))
                    {
                        // Also a fixed pattern: the full month name, then a two-digit day, a comma
                        // and a four-digit year, so day 5 prints as "05".
                        result = reportDate.Date.ToString("MMMM dd, yyyy", CultureInfo.CurrentCulture);
                    }
                    break;
            }

            // An empty string is returned, never null, except for the book-name label, which
            // passes through whatever Path.GetFileNameWithoutExtension returns.
            return result;
        }
    }
}
