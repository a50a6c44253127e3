using System;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Raised by a cell reference data source when the references of a book may have moved.
    /// </summary>
    public class CellReferencesChangedEventArgs : EventArgs
    {
        public CellReferencesChangedEventArgs(string bookName)
        {
            this.BookName = bookName;
        }

        public string BookName { get; }
    }
}
