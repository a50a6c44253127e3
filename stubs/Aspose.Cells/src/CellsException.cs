// Stand-in for the exception of the paid spreadsheet library Aspose.Cells, which is never used
// here: it is thrown when a workbook cannot be read.
using System;

namespace Aspose.Cells
{
    /// <summary>
    /// The error raised when a workbook cannot be read.
    /// </summary>
    public class CellsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CellsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The error that caused it.</param>
        public CellsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
