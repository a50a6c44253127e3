using Account = ElvaVio.Planning.Client.Account;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// Sets the picked account on the sheet.
	/// </summary>
	internal class SetAccountCommand : TreeItemValueCommand<Account>
	{
		public SetAccountCommand(IPlanningSheetController sheetController) : base(sheetController)
		{
		}

		protected override void Execute(Account value) => SheetController.SetAccount(value);
	}
}
