/*
 * Describes what a copy or move sheet dialog returned: the sheets to act on, where to put them,
 * and whether to copy rather than move. The three constructors fix the destination mode, and
 * MoveToEnd and ToNewBook are derived from which target fields stay null.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class CopyMoveSheetDialogResult
    {
        public IEnumerable<SheetLocationInfo> SourceSheets { get; }
        public BookLocationInfo TargetBook { get; }
        public SheetLocationInfo TargetBeforeSheet { get; }
        public bool CreateCopy { get; }

        /// <summary>
        /// For example, the two-argument constructor leaves both targets null, so MoveToEnd and
        /// ToNewBook are both true. The before-sheet constructor makes both false.
        /// </summary>
        public bool MoveToEnd => TargetBeforeSheet == null;
        public bool ToNewBook => TargetBook == null;

        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets, bool createCopy)
        {
            // Every constructor chains here, so each one requires at least one source sheet.
            if (sourceSheets.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", nameof(sourceSheets));
            }

            SourceSheets = sourceSheets;
            CreateCopy = createCopy;
        }

        /// <summary>
        /// Constructor used when moving to the end of an existing book.
        /// Sheets will be copied/moved to the end of the specified existing book.
        /// </summary>
        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets, BookLocationInfo targetBook, bool createCopy) :
            this(sourceSheets, createCopy)
        {
            TargetBook = targetBook ?? throw new ArgumentNullException(nameof(targetBook));
            CreateCopy = createCopy;
        }

        /// <summary>
        /// Constructor use when moving before another sheet.
        /// </summary>
        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets, SheetLocationInfo targetBeforeSheet, bool createCopy) :
            this(sourceSheets, createCopy)
        {
            TargetBeforeSheet = targetBeforeSheet ?? throw new ArgumentNullException(nameof(targetBeforeSheet));
            // The target book is taken from the given sheet, so ToNewBook is false whenever a
            // before-sheet is supplied.
            TargetBook = TargetBeforeSheet.BookLocationInfo;
            CreateCopy = createCopy;
        }
    }
}
