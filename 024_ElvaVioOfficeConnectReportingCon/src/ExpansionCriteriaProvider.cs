using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Based on an instance, sheet, and report coordinate, provides info on available expansions.
    /// </summary>
    internal class ExpansionCriteriaProvider
    {
        private readonly IInstanceDataAccess session;
        private readonly CriteriaHelper criteriaHelper;
        private readonly PartDefinitionProvider partDefinitionProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpansionCriteriaProvider"/> class.
        /// </summary>
        /// <param name="dataAccess">The underlying data access service for the selected instance.</param>
        /// <param name="criteriaHelper">Criteria helper for generating criteria from report coordinates.</param>
        /// <param name="partDefinitionProvider">The part definition provider.</param>
        public ExpansionCriteriaProvider(IInstanceDataAccess dataAccess, CriteriaHelper criteriaHelper, PartDefinitionProvider partDefinitionProvider)
        {
            // Each dependency is checked once here, so the methods below can use these fields
            // without null checks.
            this.session = Throw.IfNull(dataAccess, "dataAccess");
            this.criteriaHelper = Throw.IfNull(criteriaHelper, "criteriaHelper");
            this.partDefinitionProvider = Throw.IfNull(partDefinitionProvider, "partDefinitionProvider");
        }

        /// <summary>
        /// Returns extra coordinates needed to retrieve all data for a hierarchy or a set coordinate.
        /// </summary>
        /// <param name="bookName">Bookname where this sheet is coming from.</param>
        /// <param name="sheet">Sheet in question.</param>
        /// <param name="coordinate">Properties of coordinate in question.</param>
        /// <param name="reportDate">Date to test criteria as of.</param>
        /// <returns>Properties of the coordinate.</returns>
        public IEnumerable<CoordinateProperties> GetExpansionCoordinates(string bookName, Sheet sheet, CoordinateProperties coordinate, DateTime reportDate)
        {
            // Validate inputs
            Throw.IfNullOrWhiteSpace(bookName, "bookName");
            // Because this method is an iterator, these checks run only when enumeration starts,
            // not at the call, so a null argument surfaces at the first MoveNext.
            Throw.IfNull(sheet, "sheet");
            Throw.IfNull(coordinate, "coordinate");

            // GetDefinition is asked for a ReportSheetDefinition; the sheet is expected to be a
            // report sheet.
            var reportDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // The part is found from the coordinate's own row and column, so the result depends on
            // where the cell sits in the sheet, not on its other properties.
            var part = this.partDefinitionProvider.GetPart(bookName, sheet, coordinate.CoordinateAddress.Row, coordinate.CoordinateAddress.Column);

            // Get extra columns
            foreach (var reportCriteria in new PartExpansionCriteriaHelper().GetExpansionInfo(reportDefinition, part, this.session, reportDate))
            {
                // Each criterion is turned into its own coordinate as it is enumerated; nothing is
                // cached, so enumerating twice queries the session again.
                yield return CoordinateProperties.Create(reportCriteria, this.criteriaHelper);
            }
        }

        /// <summary>
        /// Provides a summary of expansion metadata for the given coordinate and report date.
        /// </summary>
        /// <param name="bookName">Bookname where this sheet is coming from.</param>
        /// <param name="sheet">The sheet in question.</param>
        /// <param name="coordinate">The report coordinate.</param>
        /// <param name="reportDate">The report date.</param>
        /// <returns>An object containing the summary information.</returns>
        public ExpansionSummaryInfo GetExpansionSummary(string bookName, Sheet sheet, CoordinateProperties coordinate, DateTime reportDate)
        {
            // Validate inputs
            Throw.IfNullOrWhiteSpace(bookName, "bookName");
            Throw.IfNull(sheet, "sheet");
            Throw.IfNull(coordinate, "coordinate");

            var reportDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            var part = this.partDefinitionProvider.GetPart(bookName, sheet, coordinate.CoordinateAddress.Row, coordinate.CoordinateAddress.Column);

            // Unlike GetExpansionCoordinates this is not an iterator, so the argument checks above
            // throw at the call itself.
            return PartExpansionCriteriaHelper.GetExpansionSummaryInfo(reportDefinition, part, this.session, reportDate);
        }
    }
}
