/*
 * Builds a read-only summary of an exported planning sheet: name, id parsed to an int, actuals
 * availability, start-in-plan-view flag, and the sheet type mapped to APSheetType. A null sheet or
 * an unknown sheet type throws, so every instance holds one of the three types.
 */
using System;

using ElvaVio.Common;
using ElvaVio.Planning.Client.ExportPlanningSheets;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	public class SheetInfo
	{
		public int sheetId { get; }

		public string sheetName { get; }

		public APSheetType type { get; }

		/// <summary>
		/// The only property that callers can reassign after construction.
		/// </summary>
		public bool IsAvailableInActuals { get; set; }

		public bool StartInViewByPlanMode { get; private set; }

		public SheetInfo(ElvaVio.Planning.Client.ExportPlanningSheets.Sheet sheet)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			this.sheetName = sheet.Name;
			this.sheetId = sheet.Id.ParseAsInt();
			this.IsAvailableInActuals = sheet.IsAvailableInActuals();
			this.StartInViewByPlanMode = sheet.StartInViewByPlanMode;

			switch (sheet.PlanningSheetType)
			{
				case ElvaVio.Planning.Client.PlanningSheetType.Standard:
					this.type = APSheetType.Standard;
					break;
				case ElvaVio.Planning.Client.PlanningSheetType.Modeled:
					this.type = APSheetType.Modeled;
					break;
				case ElvaVio.Planning.Client.PlanningSheetType.Cube:
					this.type = APSheetType.Cube;
					break;
				default:
					throw new PlanningClientException($"Unexpected sheet type '{sheet.PlanningSheetType}' for sheet '{this.sheetName}'.");
			}
		}
	}
}
