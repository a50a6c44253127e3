using Jalvono.MAX.Common.Data;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The result of looking up (or creating) the detail table that belongs to a Word table.
    /// </summary>
    internal class DetailTableOperationResponse
    {
        /// <summary>
        /// Gets or sets the Word table, or <c>null</c> when none was found.
        /// </summary>
        public Microsoft.Office.Interop.Word.Table Table { get; set; }

        /// <summary>
        /// Gets or sets the detail table linked to <see cref="Table"/>, or <c>null</c>.
        /// </summary>
        public DetailTable DetailTable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the operation succeeded.
        /// </summary>
        public bool Status { get; set; }
    }
}
