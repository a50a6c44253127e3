using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Class containing data for a show detail request.
    /// </summary>
    public class ShowDetailRequest
    {
        public ShowDetailRequest(IEnumerable<ReportElement> reportElements, ElvaVio.Common.Identity elementsVersion)
        {
            // Only the elements are null-checked; ElementsVersion is stored as given.
            Elements = reportElements ?? throw new ArgumentNullException(nameof(reportElements));
            ElementsVersion = elementsVersion;
        }

        /// <summary>
        /// Gets all the elements of the cells
        /// </summary>
        public IEnumerable<ReportElement> Elements { get; }

        /// <summary>
        /// Gets the elements version
        /// </summary>
        public ElvaVio.Common.Identity ElementsVersion { get; }
    }

    /// <summary>
    /// Class containing data for a show detail result.
    /// </summary>
    public class ShowDetailsResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShowDetailsResult"/> class.
        /// </summary>
        /// <param name="cells">Cells associated with this report.</param>
        /// <param name="rowCount">The row count of the cell set.</param>
        /// <param name="columnCount">The column count of the cell set.</param>
        /// <param name="hasData">True if the original query returned at least one row.</param>
        public ShowDetailsResult(IEnumerable<DetailCell> cells, int rowCount, int columnCount, bool hasData)
        {
            // Cells is stored without a null check or copy, so a lazy sequence is enumerated again
            // on every read.
            Cells = cells;
            RowCount = rowCount;
            ColumnCount = columnCount;
            HasData = hasData;
            // Success is set here only; HasData can still be false for a successful call that
            // returned no rows.
            Success = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShowDetailsResult"/> class.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public ShowDetailsResult(string errorMessage)
        {
            // Cells stays null and RowCount, ColumnCount and HasData stay at their defaults, so
            // callers check Success before reading them.
            ErrorMessage = errorMessage;
            Success = false;
        }

        /// <summary>
        /// Gets the row count for a given query
        /// </summary>
        public int RowCount { get; }

        /// <summary>
        /// Gets the column count for a given query
        /// </summary>
        public int ColumnCount { get; }

        /// <summary>
        /// Gets all cells that were returned from the query
        /// </summary>
        public IEnumerable<DetailCell> Cells { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has data.
        /// </summary>
        public bool HasData { get; }

        /// <summary>
        /// Gets a value indicating whether this call was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets the error message if there is one
        /// </summary>
        public string ErrorMessage { get; }
        /// <summary>
        /// Settable after construction, apart from the success and error constructors.
        /// </summary>
        public bool HasNoDetailDefinition { get; set; }

        /// <summary>
        /// Set alongside HasNoDetailDefinition; neither constructor assigns it, so it is null
        /// unless the caller fills it in.
        /// </summary>
        public string NoDetailDefinitionInfo { get; set; }

        /// <summary>
        /// Timing contained in for retrieving detail data and in some cases 
        /// timings for the set up queries that need to take place before the 
        /// actual detail data is fetched
        /// </summary>
        public IEnumerable<KeyValuePair<string, long>> TimingResults { get; set; }
    }
}
