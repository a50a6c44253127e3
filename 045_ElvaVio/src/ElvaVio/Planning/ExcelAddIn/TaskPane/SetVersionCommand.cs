using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// Switches the sheet to the picked version, when the controller allows that version.
	/// </summary>
	internal class SetVersionCommand : TreeItemValueCommand<Version>
	{
		public SetVersionCommand(IPlanningSheetController sheetController) : base(sheetController)
		{
		}

		protected override bool CanExecute(Version value) => SheetController.CanSelectVersion(value);

		protected override void Execute(Version value) => SheetController.SetVersion(value);
	}
}
