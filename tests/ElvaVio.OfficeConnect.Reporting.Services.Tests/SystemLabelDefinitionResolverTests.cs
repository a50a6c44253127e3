/*
 * Checks that SystemLabelDefinitionResolver turns each system label into the text a report shows.
 * Its inputs are fixed workbook, reporting-date, rounding and refresh values, and it formats dates
 * with the invariant short-date pattern under the current culture. Labels supplies one label and
 * its expected text for each theory case. A separate fact covers a workbook with a MinValue
 * creation date and no modified date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Services.Tests
{
    /// <summary>
    /// The system labels a user picks from the label list (every <see cref="SystemLabel"/> value, as
    /// LabelDefinitionProviderCore offers them) and that a document keeps, resolved for a refresh.
    /// </summary>
    public class SystemLabelDefinitionResolverTests
    {
        /// <summary>
        /// These three values are UTC, and their expected texts go through ToLocalTime, so the
        /// tests expect workbook and refresh times in local time.
        /// </summary>
        private static readonly DateTime Created = new DateTime(2023, 1, 9, 8, 30, 0, DateTimeKind.Utc);
        private static readonly DateTime Modified = new DateTime(2023, 6, 19, 8, 30, 0, DateTimeKind.Utc);
        private static readonly DateTime Refreshed = new DateTime(2024, 2, 5, 8, 30, 0, DateTimeKind.Utc);
        /// <summary>
        /// This date has an unspecified kind, and its expected texts are not converted, so the
        /// reporting date is expected exactly as given.
        /// </summary>
        private static readonly DateTime ReportDate = new DateTime(2024, 3, 5);
        private static readonly DateTimeFormatInfo Format = CultureInfo.InvariantCulture.DateTimeFormat;

        /// <summary>
        /// Uses the same invariant short-date pattern that is passed to the resolver. Because it
        /// formats with the current culture, the "/" in that pattern becomes the current culture's
        /// date separator.
        /// </summary>
        private static string Date(DateTime date) => date.ToString(Format.ShortDatePattern, CultureInfo.CurrentCulture);

        public static IEnumerable<object[]> Labels()
        {
            // SystemDate expects today's date rather than any of the fixed inputs.
            yield return new object[] { SystemLabel.SystemDate, Date(DateTime.Now) };
            yield return new object[] { SystemLabel.LastRefreshDate, Date(Refreshed.ToLocalTime()) };
            yield return new object[] { SystemLabel.ReportingDate, Date(ReportDate) };
            yield return new object[] { SystemLabel.CreationDate, Date(Created.ToLocalTime()) };
            yield return new object[] { SystemLabel.LastModifiedDate, Date(Modified.ToLocalTime()) };
            // BookName expects the workbook name without its extension, so Budget.xlsx becomes
            // Budget.
            yield return new object[] { SystemLabel.BookName, "Budget" };
            // The short and long reporting dates contain month names, so these expectations follow
            // the current culture.
            yield return new object[] { SystemLabel.ReportingDateShort, ReportDate.ToString("MMMM yyyy", CultureInfo.CurrentCulture) };
            yield return new object[] { SystemLabel.ReportingDateLong, ReportDate.ToString("MMMM dd, yyyy", CultureInfo.CurrentCulture) };
            // Rounding expects the name of the Rounding value given to the resolver.
            yield return new object[] { SystemLabel.Rounding, "Thousands" };
        }

        [Theory]
        [MemberData(nameof(Labels))]
        public void ResolvesTheLabelAUserPicked(SystemLabel label, string expected)
        {
            var workbook = new WorkbookRuntimeInfo { Name = "Budget.xlsx", CreatedDate = Created, ModifiedDate = Modified };
            var resolver = new SystemLabelDefinitionResolver(workbook, ReportDate, Rounding.Thousands, Refreshed, Format);
            var definition = new SystemLabelDefinition(label);

            // Resolve takes a list of definitions, and each value is then looked up by its
            // definition.
            var result = resolver.Resolve(new[] { definition });

            Assert.Equal(expected, result.GetLabelDefinitionValue(definition));
        }

        [Fact]
        public void AWorkbookNeverSavedHasNoModifiedDate()
        {
            // CreatedDate is MinValue and ModifiedDate keeps its default. For LastModifiedDate the
            // test expects an empty text, not a formatted date.
            var workbook = new WorkbookRuntimeInfo { Name = "Book1", CreatedDate = DateTime.MinValue };
            var resolver = new SystemLabelDefinitionResolver(workbook, ReportDate, Rounding.Ones, Refreshed, Format);
            var modified = new SystemLabelDefinition(SystemLabel.LastModifiedDate);

            Assert.Equal(string.Empty, resolver.Resolve(new[] { modified }).GetLabelDefinitionValue(modified));
        }
    }
}
