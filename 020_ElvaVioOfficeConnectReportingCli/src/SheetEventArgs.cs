using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Names the sheet, and the book holding it, that a sheet event was raised for.
    /// </summary>
    public class SheetEventArgs : EventArgs
    {
        public SheetEventArgs(string sheetIdentifier, string bookName)
        {
            SheetIdentifier = sheetIdentifier;
            BookName = bookName;
        }

        public string SheetIdentifier { get; }

        public string BookName { get; }
    }
}
