namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;

    /// <summary>
    /// Service to copy and move sheets.
    /// </summary>
    public interface ICopyMoveSheetService
    {
        /// <summary>
        /// Copy sheet within the same book.
        /// </summary>
        /// <param name="sourceSheetInfo">Source sheet info.</param>
        void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo);

        /// <summary>
        /// Copy sheet to target book.
        /// </summary>
        /// <param name="sourceSheetInfo">Source sheet info.</param>
        /// <param name="targetBookInfo">Target book info.</param>
        void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);

        /// <summary>
        /// Copy sheet before the specified sheet, in the same book.
        /// </summary>
        /// <param name="sourceSheetInfo">Source sheet info to copy.</param>
        /// <param name="beforeSheetInfo">Target sheet info on the location of the sheet to copy.</param>
        void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo);

        /// <summary>
        /// Check whether copy sheet is possible.
        /// </summary>
        /// <param name="bookInfo">Book to move sheet from.</param>
        /// <param name="targetBookInfo">Target book to move the sheet to.</param>
        /// <returns>CopyMoveResult with results.</returns>
        CanCopyMoveResult CanCopy(BookLocationInfo bookInfo, BookLocationInfo targetBookInfo);

        /// <summary>
        /// Move the sheet.
        /// </summary>
        /// <param name="sourceSheetInfo">Source sheet info to move.</param>
        void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo);

        /// <summary>
        /// Move sheet to target book.
        /// </summary>
        /// <param name="sourceSheetInfo">Source sheet info to move.</param>
        /// <param name="targetBookInfo">Target book to copy to.</param>
        void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);

        /// <summary>
        /// Move sheet before the specified sheet, in the same book.
        /// </summary>
        /// <param name="sourceSheetInfo">Source sheet info to copy.</param>
        /// <param name="beforeSheetInfo">Target sheet info on the location of the sheet to move.</param>
        void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo);

        /// <summary>
        /// Check whether move sheet is possible.
        /// </summary>
        /// <param name="sourceSheetInfo">The sheets to move.</param>
        /// <param name="targetBookInfo">Target book to move the sheet to.</param>
        /// <returns>CopyMoveResult with results.</returns>
        CanCopyMoveResult CanMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);
    }
}
