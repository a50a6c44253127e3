namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	using ElvaVio.Common;
	using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// Upgrade ISheet, ChangeList from old calendar to the new one
	/// </summary>
	public abstract class LegacyCalendarUpgrader
	{
		/// <summary>
		/// Identifier of the time dimension in cube axes
		/// </summary>
		private const string TimeDimensionId = "-3";

		/// <summary>
		/// Base class to create the class
		/// </summary>
		/// <param name="sheet">Sheet to upgrade</param>
		/// <param name="legacyTimeMap">Map for legacy timeslot</param>
		protected LegacyCalendarUpgrader(ISheet sheet, IDictionary<string, int> legacyTimeMap)
		{
			// Both arguments are mandatory; an empty map counts as missing because there would be
			// nothing to remap.
			if (sheet == null)
			{
				throw new ArgumentNullException("sheet");
			}
			if (legacyTimeMap.IsNullOrEmpty())
			{
				throw new ArgumentNullException("legacyTimeMap");
			}

			LegacyTimeMap = legacyTimeMap;
			Sheet = sheet;
		}

		/// <summary>
		/// Checks if data has timeslots and updates accordingly
		/// </summary>
		public void Upgrade()
		{
			// Get sheet type
			if (Sheet.PlanningSheetType == APSheetType.Cube)
			{
				// If time is in columns
				string axis = Sheet.CubeViewState.HorizontalAxisDimension;
				// Cube sheets with time on the horizontal axis keep timeslots in column ids.
				// Otherwise they sit in row keys at the time dimension's position, and without
				// time on either axis nothing changes.
				if (axis.Equals(TimeDimensionId, StringComparison.Ordinal))
				{
					// Update columns
					UpgradeColumns();
				}
				else
				{
					List<string> axes = Sheet.CubeViewState.VerticalAxisDimensions.ToList();
					int index = axes.IndexOf(TimeDimensionId);
					if (index >= 0)
					{
						UpgradeRows(index);
					}
				}
			}
			else
			{
				// Non-cube sheets always keep timeslots in column ids.
				UpgradeColumns();
			}

			// Timeslot is saved inside the columns, for operating sheets
		}

		/// <summary>
		/// Timeslots are found inside column identifiers
		/// </summary>
		protected abstract void UpgradeColumns();

		/// <summary>
		/// Timeslots are only found on rows for cube input, inside time identifiers, so we look up time dimension first
		/// </summary>
		/// <param name="timePosition">Id for position of the time dimnesion</param>
		protected abstract void UpgradeRows(int timePosition);

		/// <summary>
		/// Map of legacy timeslots
		/// </summary>
		protected IDictionary<string, int> LegacyTimeMap { get; }

		/// <summary>
		/// Sheet to upgrade
		/// </summary>
		protected ISheet Sheet { get; }

		#region helpers
		/// <summary>
		/// Upgrade a timeslot
		/// Throws an exception if the id is null or empty
		/// </summary>
		/// <param name="oldTimeId">Old timeslot id</param>
		/// <returns>Null if no legacy mapping found, updated id otherwise</returns>
		/// <exception cref="ArgumentException">Thrown if oldTimeId is null or empty</exception>
		protected string UpgradeTimeslot(string oldTimeId)
		{
			// Check for null
			if (string.IsNullOrEmpty(oldTimeId))
			{
				throw new ArgumentException("Value can't be null or empty.", "oldTimeId");
			}

			// Returns null or empty when no mapping exists; callers keep the old id in that case.
			return Utilities.GetNewTimeId(LegacyTimeMap, oldTimeId);
		}

		/// <summary>
		/// Upgrade a set of elements at a position
		/// </summary>
		/// <param name="oldElementIds">Csv of ids to upgrade</param>
		/// <param name="timePosition">Position to upgrade</param>
		/// <returns>Updated element ids</returns>
		/// <exception cref="ArgumentException">Thrown if oldElementIds is null or empty</exception>
		protected string UpgradeTimeslot(string oldElementIds, int timePosition)
		{
			// Check for null
			if (string.IsNullOrEmpty(oldElementIds))
			{
				throw new ArgumentException("Value can't be null or empty.", "oldElementIds");
			}

			// Upgrade the string
			StringBuilder csvResult = new StringBuilder();
			// Row keys are comma-separated element ids, and only the component at timePosition is
			// remapped. For example, "10,X,7" with timePosition 1 remaps only "X".
			string[] components = oldElementIds.Split(',');
			int i = 0;
			foreach (string component in components)
			{
				if (i > 0)
				{
					csvResult.Append(',');
				}

				if (i == timePosition)
				{
					string updated = Utilities.GetNewTimeId(LegacyTimeMap, component);
					// Unmapped time components are kept, so the key's component count never
					// changes.
					csvResult.Append(!string.IsNullOrEmpty(updated) ? updated : component);
				}
				else
				{
					// Add unchanged value
					csvResult.Append(component);
				}
				i++;
			}

			return csvResult.ToString();
		}
		#endregion
	}
}
