using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// A message produced while building, refreshing or changing a report, keyed by the id of the
    /// sheet it belongs to. An empty key and a 0:0 address make it a document message.
    /// </summary>
    public class ReportMessage : DocumentMessage<Guid>
    {
        public ReportMessage(string message, ResultMessageType type)
            : this(message, type, Guid.Empty)
        {
        }

        public ReportMessage(string message, ResultMessageType type, Guid sheetKey)
            : this(message, type, sheetKey, 0, 0)
        {
        }

        public ReportMessage(string message, ResultMessageType type, Guid sheetKey, int row, int column)
            : base(message, type, sheetKey, row, column)
        {
        }

        public ReportMessage(string message, ResultMessageType type, Guid sheetKey, string sheet, int row, int column)
            : base(message, type, sheetKey, sheet, row, column)
        {
        }

        /// <summary>
        /// Keeps the text, type and tag of <paramref name="message"/>, with no sheet.
        /// </summary>
        public ReportMessage(ResultMessage message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the text, type and tag of <paramref name="message"/> for the given sheet.
        /// </summary>
        public ReportMessage(ResultMessage message, Guid sheetKey)
            : base(message, sheetKey)
        {
        }
    }
}
