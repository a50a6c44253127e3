using ElvaVio.Common;
using ElvaVio.Planning.Client;
using Instance = ElvaVio.Common.Instance;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	/// <summary>
	/// Holds information about the current sheet so that we can find where we were after refresh.
	/// </summary>
	public class SheetContext
	{
		public Instance Instance { get; set; }

		public Version Version { get; set; }

		public string Level { get; set; }

		public string LevelId { get; set; }

		public string AccountName { get; set; }

		public string AccountId { get; set; }

		public string CurrencyDescription { get; set; }

		public APSheetType SheetType { get; set; }

		public ViewMode ViewMode { get; set; }

		public string SheetName { get; set; }

		public int? SheetId { get; set; }

		/// <summary>
		/// Only Version, Level, SheetName and SheetId decide emptiness. Instance, account,
		/// currency, sheet type and view mode are ignored.
		/// </summary>
		public bool IsEmpty => this.Version == null && this.Level == null && this.SheetName == null && !this.SheetId.HasValue;
	}
}
