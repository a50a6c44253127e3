using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Copies or moves whole sheets within a book or into another book. Per the member docs, this
	/// only works for sheets that hold reports. Overloads without a target stay in the same book,
	/// and the beforeSheetInfo overloads fix where the sheets land. CanCopy checks a whole source
	/// book against the target, while CanMove checks the specific sheets. Run the matching check
	/// before a cross-book operation.
	/// </summary>
	public interface ICopyMoveSheetService
	{
		/// <summary>
		/// Copies sheets inside the same workbook. Only works for sheets with reports.
		/// </summary>
		/// <param name="sourceSheetInfo">Source sheets to copy</param>
		void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo);

		/// <summary>
		/// Copies sheets to another workbook. Only works for sheets with reports.
		/// </summary>
		/// <param name="sourceSheetInfo">Source sheets to copy</param>
		/// <param name="targetBookInfo">Target book to copy to</param>
		void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);

		/// <summary>
		/// Copies sheets inside the same workbook. Only works for sheets with reports.
		/// </summary>
		/// <param name="sourceSheetInfo">Source sheets to copy</param>
		/// <param name="beforeSheetInfo">Sheet location to place copied sheets before</param>
		void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo);

		/// <summary>
		/// Checks whether the given source can be copied to the given target.
		/// </summary>
		/// <param name="bookInfo">Source book whose sheets possibly are copied</param> 
		/// <param name="targetBookInfo">Target book to copy to</param>
		/// <returns>Whether copy is allowed</returns>
		CanCopyMoveResult CanCopy(BookLocationInfo bookInfo, BookLocationInfo targetBookInfo);

		/// <summary>
		/// Moves sheets inside the same workbook. Only works for sheets with reports.
		/// </summary>
		/// <param name="sourceSheetInfo">Source sheets to move</param>
		void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo);

		/// <summary>
		/// Moves sheets to another workbook. Only works for sheets with reports.
		/// </summary>
		/// <param name="sourceSheetInfo">Source sheets to move</param>
		/// <param name="targetBookInfo">Target book to move to</param>
		void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);

		/// <summary>
		/// Moves sheets inside the same workbook. Only works for sheets with reports.
		/// </summary>
		/// <param name="sourceSheetInfo">Source sheets to move</param>
		/// <param name="beforeSheetInfo">Sheet location to place moved sheets before</param>
		void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo);

		/// <summary>
		/// Checks whether the given source can be moved to the given target.
		/// </summary>
		/// <param name="sourceSheetInfo">Sheets to moved</param> 
		/// <param name="targetBookInfo">Target book to move to</param>
		/// <returns>Whether move is allowed</returns>
		CanCopyMoveResult CanMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);
	}
}
