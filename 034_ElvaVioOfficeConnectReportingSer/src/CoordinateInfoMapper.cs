/*
 * Maps each sheet cell's CoordinateInfo value to a per-cell CoordinateInfoResult by overriding
 * hooks of the generic SheetResultMapper base. Cells in error get a CoordinateInfo built from true
 * and the read-only reason text rather than a null result. Sheet-level results are collected in a
 * CoordinateSheetResult.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using ElvaVio.Reporting.DataAdapter;
  using ElvaVio.OfficeConnect.Common;
  using ElvaVio.OfficeConnect.DocumentModel;
  using ElvaVio.OfficeConnect.Reporting.Common;
  using ElvaVio.OfficeConnect.Reporting.Controller;
  using ElvaVio.OfficeConnect.Reporting.DocumentModel;

  internal class CoordinateInfoMapper : SheetResultMapper<CoordinateInfo, CoordinateInfoResult, SheetResult<CoordinateInfoResult>>
  {
    public CoordinateInfoMapper(Document document, string bookName, Guid eventCorrelationId, DataInstance dataInstance, IReportElementResultProvider elementResultProvider)
      : base(document, bookName, eventCorrelationId, dataInstance, elementResultProvider)
    {
    }

    protected override CoordinateInfoResult GetErrorCellResult(CellAddress address)
    {
      // Error cells still yield a usable result, carrying true and the read-only reason text.
      return new CoordinateInfoResult(address, new CoordinateInfo(true, Strings.WritableCoordinateErrorReadOnlyReason));
    }

    protected override CoordinateInfoResult GetCellResult(CellAddress address, CoordinateInfo value, ReportOptions reportOptions, PartSuppressions suppressions)
    {
      // The value passes through unchanged, and report options and suppressions play no part in
      // it.
      return new CoordinateInfoResult(address, value);
    }

    protected override SheetResult<CoordinateInfoResult> CreateSheetResult(Guid sheetKey)
    {
      return new CoordinateSheetResult(sheetKey);
    }

    protected override bool HasValue(CoordinateInfo value)
    {
      // Only null counts as no value, so any CoordinateInfo instance, even an empty one, counts as
      // present.
      return !(value is null);
    }
  }
}
