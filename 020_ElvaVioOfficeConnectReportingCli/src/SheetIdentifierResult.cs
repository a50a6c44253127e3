using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The identifiers of one sheet: its document id, the worksheet identifier and the sheet name.
    /// </summary>
    public class SheetIdentifierResult
    {
        public SheetIdentifierResult(Guid sheetId, string worksheetId, string sheetName)
        {
            SheetId = sheetId;
            WorksheetId = worksheetId;
            SheetName = sheetName;
        }

        public Guid SheetId { get; }

        public string WorksheetId { get; }

        public string SheetName { get; }
    }
}
