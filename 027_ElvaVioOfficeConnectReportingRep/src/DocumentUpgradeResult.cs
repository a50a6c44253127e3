using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade
{
    /// <summary>
    /// The outcome of upgrading a document or its container.
    /// </summary>
    public class DocumentUpgradeResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentUpgradeResult"/> class.
        /// </summary>
        /// <param name="success">Whether the upgrade succeeded.</param>
        /// <param name="wasUpgraded">Whether anything was upgraded.</param>
        /// <param name="messages">The messages for the user.</param>
        public DocumentUpgradeResult(bool success, bool wasUpgraded, IEnumerable<ReportMessage> messages)
        {
            this.Success = success;
            this.WasUpgraded = wasUpgraded;
            this.Messages = messages ?? throw new ArgumentNullException(nameof(messages));
        }

        /// <summary>
        /// Whether the upgrade succeeded.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Whether the document was changed to a later version.
        /// </summary>
        public bool WasUpgraded { get; }

        /// <summary>
        /// The messages for the user.
        /// </summary>
        public IEnumerable<ReportMessage> Messages { get; }
    }
}
