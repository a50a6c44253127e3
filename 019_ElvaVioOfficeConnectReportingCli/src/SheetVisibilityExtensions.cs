/*
 * Converts in both directions between Excel interop's XlSheetVisibility and the client
 * SheetVisibility enum. The mapping is one-to-one over three values, so a round trip returns the
 * starting value. Any other value throws NotSupportedException instead of falling back to a
 * default.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
  using Excel = Microsoft.Office.Interop.Excel;

  /// <summary>
  /// extension methods for SheetVisibility
  /// </summary>
  internal static class SheetVisibilityExtensions
  {
    /// <summary>
    /// Transforms <see cref="Excel.XlSheetVisibility"/> to <see cref="SheetVisibility"/>
    /// </summary>
    /// <param name="visibility">The visibility.</param>
    /// <returns>SheetVisibility</returns>
    public static SheetVisibility ToSheetSheetVisibility(this Excel.XlSheetVisibility visibility)
    {
      // Each Excel value maps to the enum member of the same meaning; xlSheetVeryHidden becomes
      // VeryHidden.
      switch (visibility)
      {
        case Excel.XlSheetVisibility.xlSheetVisible:
          return SheetVisibility.Visible;
        case Excel.XlSheetVisibility.xlSheetHidden:
          return SheetVisibility.Hidden;
        case Excel.XlSheetVisibility.xlSheetVeryHidden:
          return SheetVisibility.VeryHidden;
        default:
          // Reached by any value outside the three named members, such as an integer cast to the
          // enum type.
          throw new NotSupportedException($"The visibility value is not supported: {visibility.ToString()}");
      }
    }

    /// <summary>
    /// Transforms <see cref="SheetVisibility"/> to an Excel equivalent <see cref="Excel.XlSheetVisibility"/>.
    /// </summary>
    /// <param name="visibility">The visibility.</param>
    /// <returns>XlSheetVisibility</returns>
    public static Excel.XlSheetVisibility ToExcelValue(this SheetVisibility visibility)
    {
      // The exact inverse of ToSheetSheetVisibility, so Hidden becomes xlSheetHidden and converts
      // back to Hidden.
      switch (visibility)
      {
        case SheetVisibility.Visible:
          return Excel.XlSheetVisibility.xlSheetVisible;
        case SheetVisibility.Hidden:
          return Excel.XlSheetVisibility.xlSheetHidden;
        case SheetVisibility.VeryHidden:
          return Excel.XlSheetVisibility.xlSheetVeryHidden;
        default:
          throw new NotSupportedException($"The visibility value is not supported: {visibility.ToString()}");
      }
    }
  }
}
