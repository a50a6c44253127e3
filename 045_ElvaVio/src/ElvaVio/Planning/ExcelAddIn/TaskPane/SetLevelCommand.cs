using Level = ElvaVio.Planning.Client.Level;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// Sets the picked level and refreshes the sheet.
	/// </summary>
	internal class SetLevelCommand : TreeItemValueCommand<Level>
	{
		public SetLevelCommand(IPlanningSheetController sheetController) : base(sheetController)
		{
		}

		protected override void Execute(Level value) => SheetController.SetLevelAndRefresh(value);
	}
}
