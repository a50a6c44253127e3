/*
 * Reads and writes cell fill and font colour on Excel interop ranges for the shared grid formatter
 * base. The injected range helper turns cell addresses into ranges. Only CellFill and FontColor
 * are handled; any other property throws InvalidOperationException when reading and when writing.
 */
using Microsoft.Office.Interop.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto {
	internal class GridFormatter : Clients.Excel.GridFormatter {
		private readonly IRangeHelper rangeHelper;

		public GridFormatter(IRangeHelper rangeHelper) {
			this.rangeHelper = Throw.IfNull(rangeHelper, nameof(rangeHelper));
		}

		protected override void SetFormatCore(
			IEnumerable<CellAddress> addresses,
			FormatProperty formatProperty,
			RangeFormat format) {
			// Every range from the helper gets the same property and format, and an empty address
			// list changes nothing.
			foreach (Range cellRange in rangeHelper.GetCellRanges(addresses)) {
				SetRangeFormat(cellRange, formatProperty, format);
			}
		}

		/// <summary>
		/// Reads from the single range for one cell address, so only that cell's colour is
		/// returned.
		/// </summary>
		protected override RangeFormat GetFormatting(CellAddress cellAddress, FormatProperty formatProperty) {
			switch (formatProperty) {
				case FormatProperty.CellFill:
					return rangeHelper.GetRange(cellAddress).GetInteriorColor();
				case FormatProperty.FontColor:
					return rangeHelper.GetRange(cellAddress).GetFontColor();
				default:
					throw new InvalidOperationException("Unexpected format property.");
			}
		}

		private static void SetRangeFormat(Range range, FormatProperty formatProperty, RangeFormat format) {
			switch (formatProperty) {
				case FormatProperty.CellFill:
					range.SetInteriorColor(format);
					break;
				case FormatProperty.FontColor:
					range.SetFontColor(format);
					break;
				default:
					throw new InvalidOperationException("Unexpected format property.");
			}
		}
	}
}
