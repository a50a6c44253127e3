/*
 * Turns nullable report values into cell results for one sheet, through overrides the base mapper
 * calls. A missing value becomes zero or an empty string, depending on the report options. An
 * invalid value becomes flagged error text. A valid value is divided by the rounding factor unless
 * rounding is suppressed. Every result also carries the zero and null suppression flags taken from
 * the part's suppressions.
 */
using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    internal class ReportValueSheetMapper : SheetResultMapper<ReportValue?, CellResult, CellValueSheetResult>
    {
        public ReportValueSheetMapper(Document document, string bookName, Guid eventCorrelationId, DataInstance dataInstance, IReportElementResultProvider elementResultProvider)
            : base(document, bookName, eventCorrelationId, dataInstance, elementResultProvider)
        {
        }

        /// <summary>
        /// Used when a cell cannot be produced at all; the trailing true marks the text as an error
        /// rather than a value.
        /// </summary>
        protected override CellResult GetErrorCellResult(CellAddress address)
        {
            return new CellResult(address, Strings.DataRefreshCellErrorText, true);
        }

        protected override CellResult GetCellResult(CellAddress address, ReportValue? value, ReportOptions reportOptions, PartSuppressions suppressions)
        {
            CellResult result = GetValueCellResult(address, value, reportOptions, suppressions);
            // A null suppressions object counts as no suppression, so both flags become false.
            result.SuppressZero = suppressions?.SuppressZero == true;
            result.SuppressNull = suppressions?.SuppressNull == true;
            return result;
        }

        private static CellResult GetValueCellResult(CellAddress address, ReportValue? value, ReportOptions reportOptions, PartSuppressions suppressions)
        {
            // Checked here rather than in the caller because both blank handling and rounding read
            // from the options.
            ElvaVio.Common.Throw.IfNull(reportOptions, "reportOptions");

            if (!value.HasValue)
            {
                // The blank case ignores the suppressions: it yields either a numeric zero or an
                // empty string, never an error.
                if (reportOptions.DisplayZeroForBlank)
                {
                    return new CellResult(address, decimal.Zero);
                }

                return new CellResult(address, string.Empty);
            }

            // A present but invalid value is shown as flagged error text instead of its number.
            if (!value.Value.IsValid)
            {
                return new CellResult(address, Strings.DataRefreshCellInvalidValueText, true);
            }

            // Passing null for suppressRounding when there are no suppressions lets the rounding
            // from the options apply.
            var roundedValue = GetRoundedValue(value.Value.Value, suppressions?.SuppressRounding, reportOptions.Rounding);
            return new CellResult(address, roundedValue);
        }

        protected override CellValueSheetResult CreateSheetResult(Guid sheetKey)
        {
            return new CellValueSheetResult(sheetKey);
        }

        /// <summary>
        /// The base mapper uses this to tell blank cells from cells that hold a value, whether
        /// valid or invalid.
        /// </summary>
        protected override bool HasValue(ReportValue? value)
        {
            return value.HasValue;
        }

        private static decimal GetRoundedValue(decimal value, bool? suppressRounding, Rounding rounding)
        {
            // Rounding only happens when it is not explicitly suppressed and a rounding mode is
            // set; a null suppression flag still allows it.
            if (suppressRounding != true && rounding != Rounding.None)
            {
                var roundingFactor = rounding.GetRoundingFactor();
                // This scales by division rather than rounding digits, so with a factor of 1000
                // the value 1,234,500 becomes 1234.5.
                return value / roundingFactor;
            }

            return value;
        }
    }
}
