namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	using ElvaVio.Common;
	using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	/// <summary>
	/// Helper class to upgrade a set of sheets from the legacy calendar to the new one
	/// </summary>
	public class CalendarUpgradeHelper
	{
		/// <summary>
		/// Map legacy timeIds to new ones
		/// </summary>
		private Dictionary<string, int> legacyTimeMap;

		/// <summary>
		/// Set to true if changelist needs to be upgraded
		/// </summary>
		private bool? upgradeChangelist;

		/// <summary>
		/// Instantiates the helper
		/// </summary>
		/// <param name="sessionInformation">Session information</param>
		/// <param name="sheets">Sheets to upgrade</param>
		/// <exception cref="ArgumentNullException">Thrown if any parameter is null</exception>
		public CalendarUpgradeHelper(ISessionInformation sessionInformation, IEnumerable<ISheet> sheets)
		{
			this.sessionInformation = sessionInformation ?? throw new ArgumentNullException("sessionInformation");
			// Null entries and sheets whose change list is not at version V2 are dropped here, so
			// the list only ever holds sheets pending a calendar upgrade. A null argument throws
			// instead of giving an empty list.
			this.sheets = sheets?.Where(s => s != null && NeedsCalendarUpgrade(s))?.ToList() ?? throw new ArgumentNullException("sheets");
		}

		/// <summary>
		/// Decides if the changelist shouldbe modified and must be passed to the upgrade method,
		/// storing the result in upgradeChangelist to prevent recalculation
		/// </summary>
		public bool PreserveChanges => upgradeChangelist ??= !LegacyTimeMap.IsNullOrEmpty();

		/// <summary>
		/// Gets the map of legacy timeIds, loading it once from the client
		/// </summary>
		private Dictionary<string, int> LegacyTimeMap => legacyTimeMap ??= sessionInformation.AdaptiveClient.GetLegacyTimeMap(sessionInformation.Instance?.GetInstanceCode(), sessionInformation);

		/// <summary>
		/// Both fields are set once in the constructor; the sheet list is a private copy filtered
		/// at construction.
		/// </summary>
		private readonly ISessionInformation sessionInformation;
		private readonly List<ISheet> sheets;

		/// <summary>
		/// Checks if a sheet requires upgrading.
		/// 
		/// Currently uses changelist version, but could also use other information if necessary
		/// </summary>
		/// <param name="sheet">Sheet info</param>
		/// <returns>True if sheet needs upgrading, false otherwise</returns>
		private static bool NeedsCalendarUpgrade(ISheet sheet)
		{
			// Only V2 change lists qualify; V3 ones were already remapped and V1 ones are upgraded
			// elsewhere first.
			return sheet.ChangeList.Version == "CHANGELIST_KEY_V2";
		}

		/// <summary>
		/// Checks if there are any pending sheets to upgrade
		/// </summary>
		/// <returns>True if there are pending upgrades, false otherwise</returns>
		public bool NeedsCalendarUpgrade()
		{
			return sheets.Count > 0;
		}

		/// <summary>
		/// Updates all sheets to match the new calendar, including upgrading their changelists when necessary
		/// </summary>
		/// <param name="progressProvider">Progress provider to report the upgrade status</param>
		public void HandleUpgrade(IProgress<ProgressStatus> progressProvider)
		{
			// With no pending sheets nothing is reported, and the division by the sheet count
			// below is avoided.
			if (sheets.Count == 0)
			{
				return;
			}

			// Report progress
			ProgressStatus progress = new ProgressStatus(Strings.RefreshProgressMessage, 0);
			// Progress starts at 0 and rises by 100 / count per sheet; integer division means 3
			// sheets give 33 each, ending at 99 rather than 100.
			progressProvider?.Report(progress);

			// Increment between each sheet
			int increment = 100 / sheets.Count;

			// Upgrade changelist variable. Checks if the provided map is empty or not
			if (PreserveChanges)
			{
				// Upgrade all changelists
				ChangeListUpgrader.UpgradeLegacyTimeslots(LegacyTimeMap, sheets);
			}

			// Refresh all sheets
			foreach (ISheet sheet in sheets)
			{
				// Update Timeslot first, if possible
				if (sheet.CubeViewState != null)
				{
					// Get the new id for the timeslot. If the diff date is not valid, leave as is
					string id = Utilities.GetNewTimeId(legacyTimeMap, sheet.CubeViewState.TimeSelection);
					// An empty id means the legacy value had no mapping, so the existing selection
					// is kept.
					if (!string.IsNullOrEmpty(id))
					{
						// Update the timeslot
						sheet.CubeViewState.TimeSelection = id.ToString(CultureInfo.InvariantCulture);
					}
				}

				// Refresh
				sessionInformation.UpgradeRefresh(sheet, PreserveChanges, LegacyTimeMap);

				// Report progress
				progress.ProgressPercentage += increment;
				// The same ProgressStatus instance is reported each time with its percentage
				// mutated.
				progressProvider?.Report(progress);
			}
		}
	}
}
