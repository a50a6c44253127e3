using System;
using ElvaVio.Common;
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// <see cref="SheetProgressStatus"/> object with additional references to updating the status of a workbook
    /// during asynchronous actions.
    /// </summary>
    public class SheetProgressStatus : KeyedDetailedProgressStatus<Guid>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetProgressStatus"/> class.
        /// </summary>
        /// <param name="sheetId">The sheet ID.</param>
        /// <param name="message">The message associated with the progress event.</param>
        public SheetProgressStatus(Guid sheetId, string message) : this(sheetId, message, ProgressStatusCategory.Normal)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetProgressStatus"/> class.
        /// </summary>
        /// <param name="sheetId">The sheet ID.</param>
        /// <param name="message">The message associated with the progress event.</param>
        /// <param name="category">The category of progress event.</param>
        public SheetProgressStatus(Guid sheetId, string message, ProgressStatusCategory category) : base(sheetId, message, category)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetProgressStatus"/> class.
        /// </summary>
        /// <param name="sheetId">The sheet ID.</param>
        /// <param name="message">The message associated with the progress event.</param>
        /// <param name="percentage">The percentage complete of the current action.</param>
        public SheetProgressStatus(Guid sheetId, string message, int percentage) : this(sheetId, message, percentage, ProgressStatusCategory.Normal)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetProgressStatus"/> class.
        /// </summary>
        /// <param name="sheetId">The sheet ID.</param>
        /// <param name="message">The message associated with the progress event.</param>
        /// <param name="percentage">The percentage complete of the current action.</param>
        /// <param name="category">The category of progress event.</param>
        public SheetProgressStatus(Guid sheetId, string message, int percentage, ProgressStatusCategory category) : base(sheetId, message, percentage, category)
        {
        }
    }
}
