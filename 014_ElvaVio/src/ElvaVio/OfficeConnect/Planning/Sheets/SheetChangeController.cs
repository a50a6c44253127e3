/*
 * Turns an edit in a planning cell into a sheet update and, if asked, a recorded change.
 * HandleCellChange does all its work with events suppressed. It resolves the column id from grid
 * metadata and derives the string and numeric values by column type, which may open a selection
 * for dimension and plan columns. It then skips edits that match the grid, sets the row's plan,
 * records the change and notifies the sheet and session. AddChange(PlanningCell, bool) takes the
 * same value path but only records the change. Both read the shared ActiveSheet and the session's
 * dimension-dialog state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Windows;

using ElvaVio.Planning.Client.ExcelPlanning;

using SheetBeans;
using ColType = SheetBeans.Header.ColType;
using Level = ElvaVio.Planning.Client.Level;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	public class SheetChangeController
	{
		/// <summary>
		/// Column id of the plan driver column: HandleCellChange compares it ignoring case, and
		/// AddChange compares it exactly and also matches it as a substring when choosing the
		/// change type.
		/// </summary>
		private const string PlanDriverId = "plan";

		protected ISessionInformation Environment { get; set; }

		protected ISheet ActiveSheet { get; set; }

		/// <summary>
		/// Both arguments are required; a null throws ArgumentNullException before either property
		/// is set.
		/// </summary>
		public SheetChangeController(ISessionInformation environment, ISheet activeSheet)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			if (activeSheet == null)
			{
				throw new ArgumentNullException("activeSheet");
			}

			Environment = environment;
			ActiveSheet = activeSheet;
		}

		public bool ModeledSheet => ActiveSheet.PlanningSheetType == APSheetType.Modeled;

		public bool CubeSheet => ActiveSheet.PlanningSheetType == APSheetType.Cube;

		public bool StdSheet => ActiveSheet.PlanningSheetType == APSheetType.Standard;

		/// <summary>
		/// Only headers whose name starts with "h" and that have an entry in the sheet model's
		/// gridMeta give an id, namely that entry's i value; anything else returns null, and
		/// callers then fall back to ActiveSheet.GetColumnId.
		/// </summary>
		private string getColID(CellAddress cell)
		{
			string colId = null;
			string headerName = ActiveSheet.GetGridCellHeader(cell.Column).name;
			if (headerName != null && headerName.StartsWith("h", StringComparison.Ordinal)
				&& ActiveSheet.SheetModel != null && ActiveSheet.SheetModel.gridMeta != null
				&& ActiveSheet.SheetModel.gridMeta.TryGetValue(headerName, out var headerObj))
			{
				colId = headerObj.i;
			}

			return colId;
		}

		/// <summary>
		/// Starts from the cell's raw string and double with isNumeric true, then adjusts them by
		/// grid column type; returns false only when a dimension or plan selection is canceled, and
		/// both callers then stop without recording anything.
		/// </summary>
		private bool CalculateValuesByColType(PlanningCell apcell, string valueId, string colId, out string sval, out double dval, out bool isNumeric, out bool isNumberDriver, out Dimension dim)
		{
			sval = apcell.StringValue;
			dval = apcell.DoubleValue;
			isNumeric = true;
			dim = null;
			isNumberDriver = false;
			bool cancelled = false;

			switch (this.ActiveSheet.GetGridColType(apcell.CellAddress))
			{
				case ColType.driver:
					// Driver columns are only refined when the model has sheetColumns; otherwise
					// the raw string is kept and the value stays numeric.
					if (this.ActiveSheet.SheetModel.sheetColumns != null)
					{
						// get the drivers from the sheet model
						var driver = this.ActiveSheet.GetAPDriver(apcell.CellAddress.Column);
						switch (driver.DriverType)
						{
							case DriverType.number:
								sval = apcell.StringValue;
								isNumberDriver = true;
								break;

							case DriverType.date:
								sval = apcell.toAPServerDate();
								isNumeric = false;
								break;

							case DriverType.note:
								isNumeric = false;
								break;
						}
					}

					break;

				case ColType.dimension:
					// A blank cell is sent as Strings.BlankDimensionValue, which is also the code
					// passed to the dimension lookup below.
					if (apcell.blankVal)
					{
						sval = Strings.BlankDimensionValue;
					}

					if (colId != null)
					{
						dim = this.ActiveSheet.getAPDimensionFromColIdString(colId);

						// A value id already chosen in the session's dimension dialog wins over
						// both valueId and a lookup; for example a selected id 42 becomes sval
						// "42" in invariant culture.
						if (this.Environment.DimensionDialogShown
							&& this.Environment.SelectedDimensionValueId.HasValue)
						{
							int dimensionValueId = this.Environment.SelectedDimensionValueId.Value;
							sval = dimensionValueId.ToString(CultureInfo.InvariantCulture);
						}
						else
						{
							// An explicit valueId is used as given; only without one is the value
							// looked up from the cell text, a lookup that can be canceled.
							var result = string.IsNullOrEmpty(valueId)
								? this.FindDimensionValueId(apcell, dim, sval)
								: new CellValueSelectionResult<string>(valueId);

							if (result.Canceled)
							{
								cancelled = true;
							}
							else
							{
								sval = result.Value;
							}
						}

						// Only dimension columns with a resolved colId become non-numeric; without
						// colId dim stays null and the value stays numeric.
						isNumeric = false;
					}

					break;

				case ColType.accountorplan:
					// Account-or-plan columns only change the values when the column item is an
					// AssignablePlan; the selection then follows the same order as the dimension
					// case.
					var assignablePlan = this.ActiveSheet.GetColumnItemByExcelColumn(apcell.CellAddress.Column) as AssignablePlan;
					if (assignablePlan != null)
					{
						if (this.Environment.DimensionDialogShown
							&& this.Environment.SelectedDimensionValueId.HasValue)
						{
							int dimensionValueId = this.Environment.SelectedDimensionValueId.Value;
							sval = dimensionValueId.ToString(CultureInfo.InvariantCulture);
						}
						else
						{
							var result = string.IsNullOrEmpty(valueId)
								? this.FindPlanId(apcell, assignablePlan)
								: new CellValueSelectionResult<string>(valueId);

							if (result.Canceled)
							{
								cancelled = true;
							}
							else
							{
								sval = result.Value;
							}
						}

						isNumeric = false;
					}

					break;
			}

			return !cancelled;
		}

		/// <summary>
		/// A canceled selection becomes a canceled result; otherwise the chosen plan's Id in
		/// invariant culture, or null when no value came back.
		/// </summary>
		private CellValueSelectionResult<string> FindPlanId(PlanningCell apcell, AssignablePlan assignablePlan)
		{
			var helper = new PlanValueSelectionHelper(this.Environment, this.ActiveSheet);
			var selectValueResult = helper.GetSelectedValue(assignablePlan, apcell, apcell.StringValue);

			if (selectValueResult.Canceled)
			{
				return new CellValueSelectionResult<string>(true);
			}

			var value = selectValueResult.Value;
			string valueId = value?.Id.ToString(CultureInfo.InvariantCulture);

			return new CellValueSelectionResult<string>(valueId);
		}

		/// <summary>
		/// Same pattern as FindPlanId, using the dimension helper and matching on dimensionCode,
		/// which may be the blank-value marker.
		/// </summary>
		private CellValueSelectionResult<string> FindDimensionValueId(PlanningCell apcell, Dimension dim, string dimensionCode)
		{
			var helper = new DimensionValueSelectionHelper(this.Environment, this.ActiveSheet);
			var selectValueResult = helper.GetSelectedValue(dim, apcell, dimensionCode);

			if (selectValueResult.Canceled)
			{
				return new CellValueSelectionResult<string>(true);
			}

			var value = selectValueResult.Value;
			string valueId = value?.Id.ToString(CultureInfo.InvariantCulture);

			return new CellValueSelectionResult<string>(valueId);
		}

		/// <summary>
		/// An edit counts as a no-op only if it equals the grid value, has no linked dimension, no
		/// pending dialog selection, and no existing non-note change in this row and column. A null
		/// grid cell is never a no-op.
		/// </summary>
		private bool IsPhantomChange(Dimension dimension, GridCell gridCell, PlanningCell planningCell, string rowId, ColumnId columnId)
		{
			if (gridCell == null)
			{
				return false;
			}

			string cellValue = gridCell.value;
			if (this.ModeledSheet)
			{
				if (this.ActiveSheet.GetGridCellHeader(columnId)?.DataType == DisplayAsType.Percentage)
				{
					string percentSymbol = CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;
					// Percentage columns on modeled sheets may hold a plain number in the grid, so
					// it is reformatted before comparing: "50" becomes 0.5 formatted with "P",
					// such as "50.00%" in en-US. Values already containing the symbol or not
					// parsing as decimal are left unchanged.
					if (!cellValue.Contains(percentSymbol) && decimal.TryParse(cellValue, out decimal cellValueDecimal))
					{
						cellValue = (cellValueDecimal / 100).ToString("P", CultureInfo.CurrentCulture.NumberFormat);
					}
				}
			}

			if ((dimension == null || dimension.LinkedDimensionId == 0)
				&& planningCell.ValueEquals(cellValue)
				&& !this.Environment.DimensionDialogShown
				&& !this.Environment.SelectedDimensionValueId.HasValue
				&& !this.ActiveSheet.ChangeList.HasChangeNotCellNote(rowId, columnId))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// No preset value id, so dimension and plan values are looked up from the cell text.
		/// </summary>
		public bool HandleCellChange(PlanningCell apcell, bool addChange)
		{
			return HandleCellChange(apcell, null, addChange);
		}

		/// <summary>
		/// Returns true when the edit was applied, skipped as unchanged, or its selection canceled;
		/// it stays false when row info can't be found. The lambda's return statements only leave
		/// the lambda, so result carries the outcome out.
		/// </summary>
		public bool HandleCellChange(PlanningCell apcell, string valueId, bool addChange)
		{
			if (apcell == null)
			{
				throw new ArgumentNullException("apcell");
			}

			bool result = false;
			Environment.ExecuteWithoutEvents(
				() =>
				{
					bool isNumeric = true;
					bool isNumberDriver = false;
					double dval = 0;
					string sval = "";
					string colId = getColID(apcell.CellAddress);
					Dimension dim = null;
					if (!CalculateValuesByColType(apcell, valueId, colId, out sval, out dval, out isNumeric, out isNumberDriver, out dim))
					{
						result = true;
						return;
					}

					int col = apcell.CellAddress.Column;
					int row = apcell.CellAddress.Row;
					// An id from grid metadata takes priority; otherwise the sheet resolves the
					// column id from the Excel column number.
					ColumnId columnId = colId != null ? new ColumnId(colId) : ActiveSheet.GetColumnId(col);
					bool isPlanDriver = colId?.Equals(SheetChangeController.PlanDriverId, StringComparison.OrdinalIgnoreCase) ?? false;
					RowInfo rowInfo;
					string rowId = ActiveSheet.GetRowInfo(this.Environment, row, out rowInfo);

					// Without row info nothing is recorded or notified, and the method returns
					// false.
					if (rowInfo == null)
					{
						// Some issue with the sheet structure has occurred. Tell the user about it.
						ApplicationMessageBox.Show(Strings.SavingValuesError);
						return;
					}

					AccountTreeNode acctRow = null;
					GridCell gridCell = ActiveSheet.GetGridCell(apcell.CellAddress, out acctRow);
					if (this.ModeledSheet)
					{
						// In the first column of a modeled sheet, a dimension or plan value on a
						// ChildSplit account row gets five leading spaces, e.g. "East" becomes "
						// East"; this happens before the no-op check, so that check sees the
						// indented value.
						if (apcell.CellAddress.Column == 1
							&& (dim != null || isPlanDriver)
							&& acctRow != null && acctRow.ChildSplit)
						{
							apcell.Value = string.Format(CultureInfo.CurrentCulture, "     {0}", apcell.Value);
						}
					}

					// The no-op check is skipped whenever a valueId was passed in, so a preset
					// selection is always processed.
					if (string.IsNullOrEmpty(valueId) && this.IsPhantomChange(dim, gridCell, apcell, rowId, columnId))
					{
						// phantom change do nothing
						result = true;
						return;
					}

					if (isPlanDriver)
					{
						// The chosen plan id goes to both the row info and the account node, and
						// the account keeps the trimmed cell text as its plan name.
						rowInfo.Plan = acctRow.PlanId = sval;
						acctRow.PlanName = apcell.StringValue.Trim();
					}
					else if (acctRow != null && string.IsNullOrEmpty(acctRow.PlanName) == false)
					{
						// For other columns, the row's plan comes from the session's levels keyed
						// by the account's PlanId, falling back to a lookup by plan name; an empty
						// result is only logged.
						if (Environment.levels.TryGetValue(acctRow.PlanId, out Level selectedLevel))
						{
							rowInfo.Plan = selectedLevel.Id.ToString(CultureInfo.InvariantCulture);
						}
						else
						{
							rowInfo.Plan = ActiveSheet.GetAssignablePlanId(acctRow.PlanName);
						}

						if (string.IsNullOrEmpty(rowInfo.Plan))
						{
							Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Couldn't find a level id for account with id: {0} and plan name: {1}", acctRow.acctId, acctRow.PlanName));
						}
					}

					// With addChange false the sheet cell is still updated and the session
					// notified; only the change-list entry is skipped.
					if (addChange)
					{
						AddChange(apcell, gridCell, dim, colId, rowId, dval, sval, acctRow, rowInfo, columnId, false);
					}

					ActiveSheet.CellUpdated(rowId, columnId?.Value, sval, apcell.blankVal, dval, isNumeric, dim);
					this.Environment.NotifySheetChanged();

					result = true;
					return;
				});

			return result;
		}

		/// <summary>
		/// Records a change only: unlike HandleCellChange there is no no-op check, plan resolution,
		/// sheet update or notification, and a canceled selection returns silently.
		/// </summary>
		public void AddChange(PlanningCell planningCell, bool isFormula)
		{
			if (planningCell == null)
			{
				throw new ArgumentNullException("planningCell");
			}

			bool isNumeric, isNumberDriver;
			double dval;
			string sval;
			string colId = getColID(planningCell.CellAddress);
			Dimension dim;
			if (!CalculateValuesByColType(planningCell, null, colId, out sval, out dval, out isNumeric, out isNumberDriver, out dim))
			{
				return;
			}

			// Now add the change
			AccountTreeNode acctRow = null;
			GridCell gridCell = ActiveSheet.GetGridCell(planningCell.CellAddress, out acctRow);
			RowInfo rowInfo;
			string rowId = ActiveSheet.GetRowInfo(this.Environment, planningCell.CellAddress.Row, out rowInfo);
			ColumnId columnId = colId != null ? new ColumnId(colId) : this.ActiveSheet.GetColumnId(planningCell.CellAddress.Column);

			this.AddChange(planningCell, gridCell, dim, colId, rowId, dval, sval, acctRow, rowInfo, columnId, isFormula);
		}

		protected void AddChange(PlanningCell apCell, GridCell gridCell, Dimension dim, string driverId, string rowId, double dval, string sval, AccountTreeNode acctRow, RowInfo rowInfo, ColumnId columnId, bool isFormula)
		{
			this.AddChange(gridCell, driverId, rowId, dval, sval, acctRow, rowInfo, columnId, isFormula);
		}

		/// <summary>
		/// The old value is the grid cell's ValueId when set, else its value, or empty without a
		/// grid cell. Throws if acctRow or rowInfo is null.
		/// </summary>
		protected void AddChange(GridCell gridCell, string driverId, string rowId, double dval, string sval, AccountTreeNode acctRow, RowInfo rowInfo, ColumnId columnId, bool isFormula)
		{
			if (acctRow == null)
			{
				throw new ArgumentNullException("acctRow");
			}

			if (rowInfo == null)
			{
				throw new ArgumentNullException("rowInfo");
			}

			string previousValue = string.Empty;
			var Sheet = ActiveSheet;
			if (gridCell != null)
			{
				previousValue = string.IsNullOrEmpty(gridCell.ValueId) ? gridCell.value : gridCell.ValueId;
			}

			var change = new CellChangeValue(previousValue, sval);

			// Acct change
			if (driverId == PlanDriverId)
			{
				// An existing change-list row for the account takes the new plan, so its pending
				// changes carry it.
				var row = Sheet.ChangeList.FindRow(acctRow.acctId);
				if (row != null)
				{
					row.RowInfo.Plan = rowInfo.Plan;
				}
			}

			var chg = Sheet.ChangeList.findModeledCellChange(acctRow.acctId);
			// Check to see if the change of a driver should trigger a changeupdate for over-write.
			// If this change is an update a cell overwrite action.
			if (chg != null && Sheet.GetGridCellHeader(columnId).type != SheetBeans.Header.ColType.gridCell)
			{
				Sheet.UpdateChange(chg, columnId, change, Change.ChangeType.modeledCell);
			}
			else
			{
				// Default is grid cell change type
				var changeType = Change.ChangeType.gridCell;
				if (driverId != null)
				{
					// The type is chosen by substring, so any id containing "dim", "dr", "iv" or
					// "plan" is a modeled cell, e.g. "dim3"; a null id stays a grid cell.
					if (driverId.Contains("dim") || driverId.Contains("dr") 
						|| driverId.Contains("iv") || driverId.Contains(SheetChangeController.PlanDriverId))
					{
						changeType = Change.ChangeType.modeledCell;
					}
				}

				// Calculate the delta value for delta tables and use that as the value
				if (Sheet.SheetModel.IsPlanByDelta(rowId))
				{
					// Get the previous value, if this is a deltatable then the value is stored in the cell object
					var hdr = Sheet.GetGridCellHeader(columnId);
					if (hdr.IsHiddenColumn == false)
					{
						var prevcell = Sheet.GetPlanningCell(new CellAddress(acctRow.xlRow, Sheet.GetExcelColumnIndex(columnId) - 1));
						if (prevcell.doubleVal)
						{
							sval = (dval - prevcell.DoubleValue).ToString(CultureInfo.InvariantCulture);
						}
					}
				}

				Dictionary<string, CellChangeValue> driverIdToNewValue = new Dictionary<string, CellChangeValue>();
				// Only a non-blank driver id gets a per-driver entry; the Change also stores sval
				// and the grid's previous value.
				if (!string.IsNullOrWhiteSpace(driverId))
				{
					driverIdToNewValue.Add(driverId, change);
				}

				var colChange = new Change(driverIdToNewValue, sval, gridCell == null ? null : gridCell.value, columnId, null, changeType)
				{
					IsFormula = isFormula,
				};

				Sheet.AddChange(rowId, rowInfo, colChange);
			}
		}
	}
}
