using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Performance result.
    /// </summary>
    public class PerformanceResult
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the elapsed time (in milliseconds).
        /// </summary>
        public long Time { get; set; }

        /// <summary>
        /// Gets or sets the result strings.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> StringResults { get; set; }

        /// <summary>
        /// Gets or sets the result numbers.
        /// </summary>
        public IEnumerable<KeyValuePair<string, long>> NumericResults { get; set; }
    }
}
