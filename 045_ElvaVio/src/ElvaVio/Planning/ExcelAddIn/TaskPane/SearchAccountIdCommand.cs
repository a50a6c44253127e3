using System;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using Account = ElvaVio.Planning.Client.Account;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// Matches the tree item of the account with the id.
	/// </summary>
	internal class SearchAccountIdCommand : ISearchCommand
	{
		private readonly string accountId;

		public SearchAccountIdCommand(string accountId)
		{
			this.accountId = accountId;
		}

		public bool Match(TreeItem item) => item?.Value is Account account && string.Equals(account.Id, accountId, StringComparison.Ordinal);
	}
}
