using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides the report element results.
    /// </summary>
    public class ReportElementsEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the report element result.
        /// </summary>
        public ReportElementResult Result { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementsEventArgs"/> class.
        /// </summary>
        /// <param name="result"><see cref="ReportElementResult"/>.</param>
        public ReportElementsEventArgs(ReportElementResult result)
        {
            // Result is stored as given; a null result is allowed and passed on to handlers.
            this.Result = result;
        }
    }
}
