using System;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    /// <summary>
    /// Diagnostic information about a change that an upgrade task made to a document.
    /// </summary>
    public class UpgradeResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeResult"/> class.
        /// </summary>
        /// <param name="message">The message that tells the user about the change.</param>
        public UpgradeResult(ReportMessage message)
        {
            this.Message = message ?? throw new ArgumentNullException(nameof(message));
        }

        /// <summary>
        /// The message that tells the user about the change.
        /// </summary>
        public ReportMessage Message { get; }
    }
}
