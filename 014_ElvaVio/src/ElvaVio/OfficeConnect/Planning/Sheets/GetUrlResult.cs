using System;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Get Url helper class that contains the result flag and response uri/string.
    /// </summary>
    public class GetUrlResult
    {
        /// <summary>
        /// Gets or sets the response uri.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether response uri headers were retrieved successfully.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the response header error message.
        /// </summary>
        public string Message { get; set; }
    }
}
