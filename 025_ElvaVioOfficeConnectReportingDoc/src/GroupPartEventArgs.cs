using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Names the part that joined or left a <see cref="ReportGroup"/>.
    /// </summary>
    public class GroupPartEventArgs : EventArgs
    {
        public GroupPartEventArgs(ReportPart part)
        {
            this.Part = part ?? throw new ArgumentNullException(nameof(part));
        }

        /// <summary>
        /// Gets the part that was added or removed.
        /// </summary>
        public ReportPart Part { get; }
    }
}
