namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	using ElvaVio.Common;
	using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	/// <summary>
	/// Utility class used to upgrade changelist from VF2 to VF3
	/// </summary>
	public static class ChangeListUpgrader
	{
		private static ISheet upgradeSheet;

		/// <summary>
		/// Upgrade the changelist from version 2 to version 3
		/// </summary>
		/// <param name="oldChangeList">JObject of the old change list</param>
		/// <param name="version">version of the old change list</param>
		/// <param name="sheet">Sheet to be upgraded</param>
		/// <returns>Upgraded ChangeList</returns>
		public static ChangeList UpgradeChangeList(JObject oldChangeList, int version, ISheet sheet)
		{
			// Validation happens before the static upgradeSheet is assigned, so a rejected call
			// leaves it unchanged.
			if (oldChangeList == null)
			{
				throw new ArgumentNullException("oldChangeList");
			}

			// Only versions 1 and 2 are accepted; 3 is current. Values of 0 or below pass this
			// check but skip the version 1 conversion.
			if (version >= 3)
			{
				throw new ArgumentException("Version must be below the current version");
			}

			if (sheet == null)
			{
				throw new ArgumentNullException("sheet");
			}

			// Stored statically for the version 1 helpers that resolve column ids; this makes
			// concurrent upgrades share one sheet reference.
			upgradeSheet = sheet;

			// Upgrade to version 2
			if (version == 1)
			{
				oldChangeList = ConvertVersion1To2(oldChangeList);
			}

			// upgrade to version3
			JObject jo = ConvertVersion2To3(oldChangeList);

			JsonSerializerSettings settings = new JsonSerializerSettings()
			{
				NullValueHandling = NullValueHandling.Ignore
			};
			// Null tokens are ignored when deserializing, so absent optional properties keep the
			// ChangeList defaults.
			ChangeList upgrade = jo.ToObject<ChangeList>(Newtonsoft.Json.JsonSerializer.Create(settings));

			// Mark it as upgraded
			if (version <= 2)
			{
				// The result is marked V2 rather than V3, so a later legacy timeslot pass still
				// picks this sheet up for calendar remapping.
				upgrade.Version = "CHANGELIST_KEY_V2";
			}

			return upgrade;
		}

		/// <summary>
		/// Upgrade legacy timeslots
		/// </summary>
		/// <param name="legacyTimeMap">Map of timeslots</param>
		/// <param name="sheets">Sheets to upgrade</param>
		/// <exception cref="ArgumentNullException">Thrown if any parameter is not specified</exception>
		public static void UpgradeLegacyTimeslots(IDictionary<string, int> legacyTimeMap, IEnumerable<ISheet> sheets)
		{
			// An empty map is rejected too, reported with the same ArgumentNullException as null.
			if (legacyTimeMap.IsNullOrEmpty())
			{
				throw new ArgumentNullException("legacyTimeMap");
			}

			if (sheets == null)
			{
				throw new ArgumentNullException("sheets");
			}

			// Iterate over sheets
			foreach (ISheet sheet in sheets)
			{
				// Create the upgrader
				LegacyCalendarUpgrader upgrader = new ChangeListLegacyCalendarUpgrader(sheet, legacyTimeMap);

				// Do the upgrade
				if (sheet != null && sheet.ChangeList.Version != "CHANGELIST_KEY_V3")
				{
					// The version is set to V3 only after a successful upgrade, so a sheet is not
					// remapped twice by later calls.
					upgrader.Upgrade();

					// Set version to latest
					sheet.ChangeList.Version = "CHANGELIST_KEY_V3";
				}
			}
		}

		#region sheetRows upgrade from version 1 to version 2
		/// <summary>
		/// Convert from version 1 to version 2
		/// </summary>
		/// <param name="oldChangeList">olde change list</param>
		/// <returns>New changelist version 2</returns>
		private static JObject ConvertVersion1To2(JObject oldChangeList)
		{
			// The change count is copied as is; a change list without rows returns with only this
			// property.
			JObject newChangeList = new JObject(new JProperty("_changeCount", oldChangeList["_changeCount"]));
			if (oldChangeList["rows"] == null)
			{
				return newChangeList;
			}

			JObject rows = new JObject();
			newChangeList.Add("rows", rows);
			foreach (JProperty oldChangeRow in oldChangeList["rows"])
			{
				// Each old row holds an array of changes; row-level info is taken from its first
				// change only.
				JArray sheetRows = oldChangeRow.First.Value<JArray>(); // rows
				JObject firstChange = sheetRows.First as JObject; // first change for row

				if (firstChange != null)
				{
					// convert from rows to changelistrows and change 
					JArray convertedChanges = new JArray(sheetRows.Select(c => UpgradeVersion1Change(c)));
					// All changes in a row are assumed to share the plan, account and split data
					// of the first.
					JProperty rowInfo = UpgradeVersion1RowInfo(firstChange);

					JObject convertedRow = new JObject(rowInfo,
						new JProperty("Changes", convertedChanges));

					rows[oldChangeRow.Name] = convertedRow;
				}
			}

			return newChangeList;
		}

		/// <summary>
		/// Convert from version 2 to version 3
		/// </summary>
		/// <param name="oldChangeList">old change list</param>
		/// <returns>new change list</returns>
		private static JObject ConvertVersion2To3(JObject oldChangeList)
		{
			// no conversion is needed, just return back
			return oldChangeList;
		}

		/// <summary>
		/// Upgrade the rowInfo properties
		/// </summary>
		/// <param name="firstChange">first change</param>
		/// <returns>json representation of the row info</returns>
		private static JProperty UpgradeVersion1RowInfo(JObject firstChange)
		{
			JObject rowInfo = new JObject(
				 new JProperty("Plan", firstChange["plan"]),
				 new JProperty("AccountId", firstChange["accId"]));

			// Split fields are only added when isSplit is true; a missing isSplit counts as false.
			if (firstChange["isSplit"]?.Value<bool>() == true)
			{
				string accountSplitName = firstChange["accName"].Value<string>();
				string accountId = GetVersion1AccountId(
					(Change.ChangeType)firstChange["type"].Value<int>(),
					firstChange["parentAccId"].Value<string>(),
					firstChange["inputAccountId"].Value<string>());

				// add the properties
				rowInfo["IsSplit"] = true;
				// Split ids are normalised to start with "S", for example "123" becomes "S123"; an
				// empty id yields null.
				rowInfo["AccountSplitId"] =
					EnsurePrefix(
						"S",
						(string)firstChange["acctSplitId"]);

				if (!string.IsNullOrEmpty(accountId))
				{
					rowInfo["AccountId"] = accountId;
				}

				if (!string.IsNullOrEmpty(accountSplitName))
				{
					rowInfo["AccountSplitName"] = accountSplitName;
				}

				// Only modeled sheets carry the parent split id.
				if (upgradeSheet.PlanningSheetType == APSheetType.Modeled)
				{
					rowInfo["ParentAccountSplitId"] = firstChange["parentAccId"];
				}
			}

			return new JProperty("RowInfo", rowInfo);
		}

		/// <summary>
		/// Upgrade a change from version 1 to version 2 schema
		/// </summary>
		/// <param name="version1Change">Change from version 1</param>
		/// <returns>json representation of version 2.</returns>
		private static JObject UpgradeVersion1Change(JToken version1Change)
		{
			JObject version2Change = new JObject();
			// type, value, origValue, xlCol and number are read unconditionally, so a version 1
			// change missing any of these keys throws here.
			Change.ChangeType changeType = (Change.ChangeType)version1Change["type"].Value<int>();
			string valueString = version1Change["value"].Value<string>();
			string originValuteString = version1Change["origValue"].Value<string>();
			int? excelColumn = version1Change["xlCol"].Value<int?>();
			JToken slots = version1Change.SelectToken("slots");
			ColumnId columnId = GetVersion1ColumnId(
				changeType,
				version1Change["number"].Value<string>(),
				excelColumn);

			// add the properties.  Optional ones first
			version2Change["type"] = (int)changeType;
			// Optional properties are copied even when null; null handling during deserialization
			// drops them.
			version2Change["RollupMode"] = version1Change["rollupMode"];
			version2Change["CellNoteText"] = version1Change["cellNoteText"];
			version2Change["DriversAndDimensions"] = GetDriversAndDimensions(version1Change["driversAndDimensions"]);

			if (columnId != null)
			{
				version2Change["ColumnId"] = new JObject(new JProperty("Value", columnId.Value));
			}

			if (valueString != null)
			{
				version2Change["value"] = valueString;
			}

			if (originValuteString != null)
			{
				version2Change["origValue"] = originValuteString;
			}

			if (slots != null && slots.Any())
			{
				version2Change["Slots"] = GetVersion1Slots(slots);
			}

			return version2Change;
		}

		/// <summary>
		/// Get the version 1 account id based on a few parameters
		/// </summary>
		/// <param name="type">type string</param>
		/// <param name="parentAccountId">parent account id</param>
		/// <param name="inputAccountId">input account id</param>
		/// <returns>resulting account id </returns>
		private static string GetVersion1AccountId(Change.ChangeType type, string parentAccountId, string inputAccountId)
		{
			// Split rows use the input account; other split and cell changes use the parent
			// account. Any other type yields null and the original accId is kept.
			switch (type)
			{
				case Change.ChangeType.splitRow: return inputAccountId;

				case Change.ChangeType.deleteSplit:
				case Change.ChangeType.addSplit:
				case Change.ChangeType.renameSplit: return parentAccountId;

				case Change.ChangeType.modeledCell:
				case Change.ChangeType.addCellNote:
				case Change.ChangeType.deleteCellNote:
				case Change.ChangeType.multiCell: return parentAccountId;
			}

			// unable to find the account id, just return null
			return null;
		}

		/// <summary>
		/// Get the new column id from version 1
		/// </summary>
		/// <param name="type">change type</param>
		/// <param name="number">timeslot index of number</param>
		/// <param name="excelColumn">excel column referenced </param>
		/// <returns>a new column id object</returns>
		private static ColumnId GetVersion1ColumnId(Change.ChangeType type, string number, int? excelColumn)
		{
			ColumnId result = null;

			// Split changes carry no column id. Cell note changes resolve through the Excel
			// column, and other cell changes through the timeslot number.
			switch (type)
			{
				// this has nulls. don't do the rest
				case Change.ChangeType.addSplit:
				case Change.ChangeType.deleteSplit:
				case Change.ChangeType.splitRow:
					return null;

				// add and delete cell notes have different inputs than modeledCell and multicell ID basedon excel columns
				case Change.ChangeType.deleteCellNote:
					result = excelColumn.HasValue ? upgradeSheet.GetColumnId(excelColumn.Value) : null;
					break;

				case Change.ChangeType.addCellNote:
					result = excelColumn.HasValue ? upgradeSheet.GetColumnId(excelColumn.Value) : null;
					break;

				// all other changes are cell changes
				default:
				{
					// timeslots contain values of "-1" to identify excel columns. try int conversion
					int timeslot;
					// "-1" means the Excel column identifies the cell. Another integer is a
					// relative timeslot, and a non-numeric string is kept as a literal column id.
					if (int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out timeslot))
					{
						if (timeslot == -1)
						{
							// timeslot is excel column
							result = excelColumn.HasValue ? upgradeSheet.GetColumnId(excelColumn.Value) : null;
						}
						else
						{
							// get the new mapped timeslot
							result = upgradeSheet.GetColumnIdForRelativeTimeslot(timeslot);
						}
					}
					else
					{
						// do no map and write the string
						result = new ColumnId(number);
					}

					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Ensure that a string starts with the prefix.
		/// If it does not, leading characters matching the prefix characters are removed
		/// from the string and the prefix is added to the front
		/// </summary>
		/// <param name="prefix">prefix to check</param>
		/// <param name="desiredString">string to check</param>
		/// <returns>string with prefix</returns>
		private static string EnsurePrefix(string prefix, string desiredString)
		{
			// Null or empty input yields null rather than just the prefix.
			if (string.IsNullOrEmpty(desiredString))
			{
				return null;
			}

			if (desiredString.StartsWith(prefix, StringComparison.Ordinal))
			{
				return desiredString;
			}

			// For one-character prefixes nothing is stripped: prefix "S" with "ABC" gives "SABC".
			if (prefix.Length <= 1)
			{
				// kindly add the prefix anyways. a prefix of S added to ABC = SABC
				return prefix + desiredString;
			}
			else
			{
				// prefix is multple characters. remove leading prefix characters from desiredString
				foreach (char ch in prefix)
				{
					// At most one leading character is removed per prefix character, checked in
					// prefix order. With prefix "AB", "BX" becomes "ABX" and "ABX" is returned
					// unchanged.
					if (desiredString[0].Equals(ch))
					{
						desiredString = desiredString.Remove(0, 1);
					}
				}

				return prefix + desiredString;
			}
		}

		/// <summary>
		/// Get driversAndDimensions in new format
		/// </summary>
		/// <param name="driversAndDims">old style dimensions</param>
		/// <returns>new style dimensions</returns>
		private static JObject GetDriversAndDimensions(JToken driversAndDims)
		{
			if (driversAndDims == null)
			{
				return null;
			}

			// convert from old style to new
			JObject newDims = new JObject();
			// Each old dimension becomes an Original/New pair whose Original is empty, because
			// version 1 kept only the new value.
			foreach (JProperty prop in driversAndDims.Children<JProperty>())
			{
				newDims[prop.Name] = new JObject(
					new JProperty("Original", string.Empty),
					new JProperty("New", prop.Value));
			}

			return newDims;
		}

		/// <summary>
		/// Get version 1 slot
		/// </summary>
		/// <param name="slots">slots from version 1</param>
		/// <returns>slots in version 2</returns>
		private static JArray GetVersion1Slots(JToken slots)
		{
			JArray newSlots = new JArray();
			foreach (JObject slot in slots)
			{
				JObject newSlot = new JObject();

				JToken number = slot["number"];
				JToken value = slot["value"];

				if (number != null)
				{
					// The cast requires number to be an integer token. An unmapped timeslot writes
					// a null Value.
					ColumnId columnId = upgradeSheet.GetColumnIdForRelativeTimeslot((int)number);
					newSlot["ColumnId"] = new JObject(new JProperty("Value", columnId?.Value));
				}

				if (value != null)
				{
					newSlot["value"] = value;
				}

				newSlots.Add(newSlot);
			}

			return newSlots;
		}
		#endregion // sheetRows from version 1 to version 2
	}
}
