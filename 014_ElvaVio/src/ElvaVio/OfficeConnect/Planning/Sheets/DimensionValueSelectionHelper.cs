/*
 * Adapts the generic cell value selection to dimensions: each value is named by its code, looked
 * up by id or by exact code, and the dimension's values are built into a tree for picking.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Planning.Windows.Wpf;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	internal class DimensionValueSelectionHelper : CellValueSelectionHelper<Dimension, DimensionValue>
	{
		public DimensionValueSelectionHelper(ISessionInformation session, ISheet sheet) : base(session, sheet) { }

		/// <summary>
		/// The code, not any other text of the value, is the name the base class works with.
		/// </summary>
		protected override string GetItemName(DimensionValue item)
		{
			return item.Code;
		}

		protected override DimensionValue GetItemById(Dimension column, int id)
		{
			return column.Values.GetDimensionValueById(id);
		}

		protected override IEnumerable<DimensionValue> GetItemsByName(Dimension column, string name)
		{
			// Ordinal comparison makes the code match case-sensitive and culture-independent.
			return column.Values.GetDimensionValuesByCode(name, StringComparison.Ordinal);
		}

		protected override BuildTreeResult GetTree(Dimension column)
		{
			DimensionValuesTreeHelper helper = new DimensionValuesTreeHelper();
			// A new tree helper is made on each call and given all of the column's values.
			return helper.BuildTree((IEnumerable<DimensionValue>)column.Values, null);
		}
	}
}
