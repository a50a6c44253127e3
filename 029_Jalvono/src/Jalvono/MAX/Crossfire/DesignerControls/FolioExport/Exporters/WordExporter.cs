using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells;
using Aspose.Words;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Interfaces;

namespace Jalvono.MAX.Crossfire.DesignerControls.FolioExport.Exporters
{
	/// <summary>
	/// Exports to Word: turns a range of a workbook into a Word table, one table cell for each cell
	/// of the range, with the values as Excel shows them.
	/// </summary>
	public class WordExporter : ExporterBase, IExcelLinkingWordConversion
	{
		public WordExporter()
			: base(FolioExportFormat.Word, "Word", "Word Documents (*.docx)|*.docx")
		{
		}

		/// <summary>
		/// For a column width, the number of spaces to leave out when a value is padded to the width.
		/// </summary>
		public Dictionary<double, double> SpacesToDecrement { get; set; } = new Dictionary<double, double>();

		/// <summary>
		/// True when the last range converted held a percentage.
		/// </summary>
		public bool FoundPercentageFormat { get; set; }

		/// <summary>
		/// Splits a formatted number into its integer part, its decimals and what follows them, so
		/// that the decimals of a column can be aligned.
		/// </summary>
		public string AlignDecimalsRegex => @"^(?<integer>[^\d.]*[\d,]*)(?<decimals>\.\d+)?(?<suffix>\D*)$";

		/// <summary>
		/// Writes the range as a table at the cursor of the builder and returns the table. A merged
		/// area keeps its value in its first cell; its other cells stay empty.
		/// </summary>
		public Aspose.Words.Tables.Table GetDocumentPart(Worksheet excelWorksheet, Aspose.Cells.Range range, Document doc, DocumentBuilder builder)
		{
			if (range == null)
			{
				throw new ArgumentNullException(nameof(range));
			}

			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}

			this.FoundPercentageFormat = false;
			var table = builder.StartTable();
			for (int row = 0; row < range.RowCount; row++)
			{
				for (int column = 0; column < range.ColumnCount; column++)
				{
					builder.InsertCell();
					builder.Write(this.GetCellText(range, row, column));
				}

				builder.EndRow();
			}

			builder.EndTable();
			return table;
		}

		/// <summary>
		/// Formats the value of a cell in accounting style for a column of the given width (in
		/// characters): the currency symbol on the left, the number on the right, spaces between.
		/// </summary>
		public string ApplyAccountingFormat(Aspose.Cells.Cell excelCell, double colWidth)
		{
			if (excelCell == null)
			{
				throw new ArgumentNullException(nameof(excelCell));
			}

			string text = excelCell.StringValue.Trim();
			int numberStart = 0;
			while (numberStart < text.Length && !char.IsDigit(text[numberStart]) && "-(.".IndexOf(text[numberStart]) < 0)
			{
				numberStart++;
			}

			string symbol = text.Substring(0, numberStart).Trim();
			string number = text.Substring(numberStart);
			int spaces = (int)colWidth - symbol.Length - number.Length;
			if (this.SpacesToDecrement != null && this.SpacesToDecrement.TryGetValue(colWidth, out double decrement))
			{
				spaces -= (int)decrement;
			}

			return symbol + new string(' ', Math.Max(1, spaces)) + number;
		}

		private string GetCellText(Aspose.Cells.Range range, int row, int column)
		{
			var cell = range.GetCellOrNull(row, column);
			if (cell == null)
			{
				return string.Empty;
			}

			var merged = cell.GetMergedRange();
			if (merged != null && (merged.FirstRow != range.FirstRow + row || merged.FirstColumn != range.FirstColumn + column))
			{
				return string.Empty;
			}

			string text = cell.StringValue;
			if (text.TrimEnd().EndsWith("%", StringComparison.Ordinal))
			{
				this.FoundPercentageFormat = true;
			}

			return text;
		}
	}
}
