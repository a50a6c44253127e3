using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// CellExplorer Response
    /// </summary>
    public class CellExplorerResult
    {
        /// <summary>
        /// CellExplorer URL
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Flag to indicate CellExplorer call success or failure.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// CellExplorer error/success message
        /// </summary>
        public string Message { get; set; }
    }
}
