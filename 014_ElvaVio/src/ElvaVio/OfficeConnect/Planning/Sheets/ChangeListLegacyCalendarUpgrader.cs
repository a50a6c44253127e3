namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Upgrade changelist with legacy timeslot mapping
	/// </summary>
	public class ChangeListLegacyCalendarUpgrader : LegacyCalendarUpgrader
	{
		/// <summary>
		/// Create the helper
		/// </summary>
		/// <param name="sheet">Sheet to upgrade</param>
		/// <param name="legacyTimeMap">Legacy timeslots to map</param>
		public ChangeListLegacyCalendarUpgrader(ISheet sheet, IDictionary<string, int> legacyTimeMap) : base(sheet, legacyTimeMap)
		{
		}

		/// <summary>
		/// Upgrade columns in change list
		/// </summary>
		protected override void UpgradeColumns()
		{
			// Iterate over rows
			foreach (KeyValuePair<string, RowChanges> row in Sheet.ChangeList.Rows)
			{
				// Iterate over changes
				foreach (Change change in row.Value.Changes)
				{
					// Update columnId if needed
					string oldId;
					// Column and slot ids are replaced only when the legacy map yields a new id;
					// unmapped ids stay as they were.
					if (change.ColumnId != null)
					{
						oldId = UpgradeTimeslot(change.ColumnId.Value);

						// Assign only if mapped (valid date)
						if (!string.IsNullOrEmpty(oldId))
						{
							change.ColumnId.Value = oldId;
						}
					}

					// Update slots if needed
					if (change.Slots != null)
					{
						foreach (Slot slot in change.Slots)
						{
							// Slots without a column id are skipped, since UpgradeTimeslot throws on
							// null or empty ids.
							if (slot.ColumnId == null || string.IsNullOrEmpty(slot.ColumnId.Value))
							{
								continue;
							}

							oldId = UpgradeTimeslot(slot.ColumnId.Value);

							// Assign only if mapped (valid date)
							if (!string.IsNullOrEmpty(oldId))
							{
								slot.ColumnId.Value = oldId;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Upgrade cube rows with time
		/// </summary>
		/// <param name="timePosition">Position id</param>
		protected override void UpgradeRows(int timePosition)
		{
			// Two step update needed, due to colliding ids (same new id being used by another old id and thus in the same iteration)

			// Get a local copy of all rows' keys
			IEnumerable<string> oldRowIds = Sheet.ChangeList.Rows.Select(r => r.Key).ToList();

			// Iterate over all changed rows
			foreach (string key in oldRowIds)
			{
				// Update rowId if needed
				Sheet.ChangeList.UpdateRow(key, UpgradeTimeslot(key, timePosition));
			}
		}
	}
}
