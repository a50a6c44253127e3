/*
 * Event data for spreadsheet location changes, naming the workbook, optionally a sheet, and a flag
 * marking a manually triggered change.
 */
using System;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    public class SpreadsheetLocationsChangedEventArgs : LocationsChangedEventArgs
    {
        public string BookName { get; }
        public string SheetName { get; }
        public bool IsManuallyTriggered { get; }

        public SpreadsheetLocationsChangedEventArgs(string bookName)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", "bookName");
            }
            BookName = bookName;
        }

        /// <summary>
        /// Chains to the book constructor first, so ("", "Sheet1") fails on bookName before
        /// sheetName is checked; IsManuallyTriggered stays false.
        /// </summary>
        public SpreadsheetLocationsChangedEventArgs(string bookName, string sheetName)
            :this(bookName)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("Value can't be null or empty.", "sheetName");
            }

            SheetName = sheetName;
        }

        /// <summary>
        /// Leaves SheetName null while setting the flag.
        /// </summary>
        public SpreadsheetLocationsChangedEventArgs(string bookName, bool isManuallytriggered) :
            this(bookName)
        {
            IsManuallyTriggered = isManuallytriggered;
        }

        /// <summary>
        /// Runs both name checks through the chain, book first, before setting the flag.
        /// </summary>
        public SpreadsheetLocationsChangedEventArgs(string bookName, string sheetName, bool isManuallytriggered) :
            this(bookName, sheetName)
        {
            IsManuallyTriggered = isManuallytriggered;
        }
    }
}
