/*
 * Records, per grid row, which column ids and timespans the planning calculation engine has locked
 * or unlocked, in a shape that XmlSerializer can write and read. RowLockInfo holds the serialized
 * list of RowLockColumnInfo entries and a lazily built dictionary from row id to entry. Update
 * merges one DacLockInfo into the matching entry and creates the entry when none exists. Each
 * column id that Update touches ends up in exactly one of the two sets. Setting one timespan
 * clears the other. Clear empties both the list and the dictionary so they stay matched.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
    using ElvaVio.Planning.Client.ExcelPlanning;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    [XmlRoot("RowLockInfoCollection")]
    public sealed class RowLockInfo
    {
        /// <summary>
        /// The list is get-only, so deserialization adds items to this existing instance; the
        /// lookup is built from it later by PopulateDictionary, on the first Update.
        /// </summary>
        [XmlArray("RowLockInfo")]
        [XmlArrayItem("rowLockInfo")]
        public List<RowLockColumnInfo> DacLockRows { get; } = new List<RowLockColumnInfo>();

        [XmlIgnore]
        public bool IsEmpty => DacLockRows.Count == 0;
        /// <summary>
        /// Maps RowId to its entry in DacLockRows. It is not serialized and stays null until the
        /// first Update.
        /// </summary>
        [XmlIgnore]
        private Dictionary<string, RowLockColumnInfo> dacLockInfoLookup;

        internal void Clear()
        {
            dacLockInfoLookup?.Clear();
            DacLockRows?.Clear();
        }

        // Updates the lock lists given the returned DacLockInfo coming from the planning calculation engine.
        internal void Update(DacLockInfo dacLockInfo)
        {
            if (dacLockInfo == null) { throw new ArgumentNullException("dacLockInfo"); }
            PopulateDictionary();

            RowLockColumnInfo lockedUnlockedColumnInfo;
            // A row seen for the first time is added to both the dictionary and the list, so later
            // lookups find the same instance.
            if (!dacLockInfoLookup.TryGetValue(dacLockInfo.RowId, out lockedUnlockedColumnInfo))
            {
                lockedUnlockedColumnInfo = new RowLockColumnInfo(dacLockInfo.RowId);
                dacLockInfoLookup[dacLockInfo.RowId] = lockedUnlockedColumnInfo;
                DacLockRows.Add(lockedUnlockedColumnInfo);
            }

            // Locked columns/timespans
            if (!dacLockInfo.LockedColumns.SplitColumnsIds.IsNullOrEmpty())
            {
                // Example: a row with Unlocked {c1, c2} that receives Locked {c2} ends with Locked
                // {c2} and Unlocked {c1}; the Remove call keeps each id in one set only.
                foreach (var columnIdInt in dacLockInfo.LockedColumns.SplitColumnsIds)
                {
                    lockedUnlockedColumnInfo.LockedColumnIds.Add(columnIdInt);
                    lockedUnlockedColumnInfo.UnlockedColumnIds.Remove(columnIdInt);
                }
            }
            if (!string.IsNullOrEmpty(dacLockInfo.LockedColumns.Timespan))
            {
                lockedUnlockedColumnInfo.LockedTimespan = dacLockInfo.LockedColumns.Timespan; // Locked takes precedence over unlocked so only need to alter Locked.
                lockedUnlockedColumnInfo.UnlockedTimespan = null; // Remove unlocked timespan just in case it was set previously.
            }

            // Unlocked columns/timespans
            if (!dacLockInfo.UnlockedColumns.SplitColumnsIds.IsNullOrEmpty())
            {
                // This pass runs after the locked pass, so an id that appears in both lists of the
                // same DacLockInfo ends up unlocked only.
                foreach (var columnIdInt in dacLockInfo.UnlockedColumns.SplitColumnsIds)
                {
                    lockedUnlockedColumnInfo.UnlockedColumnIds.Add(columnIdInt);
                    lockedUnlockedColumnInfo.LockedColumnIds.Remove(columnIdInt);
                }
            }
            // When one DacLockInfo carries both timespans, this later branch wins:
            // UnlockedTimespan is kept and LockedTimespan ends as null.
            if (!string.IsNullOrEmpty(dacLockInfo.UnlockedColumns.Timespan))
            {
                lockedUnlockedColumnInfo.UnlockedTimespan = dacLockInfo.UnlockedColumns.Timespan;  // Zero out the locked timespan just in case it was set previously.
                lockedUnlockedColumnInfo.LockedTimespan = null;
            }
        }

        private void PopulateDictionary()
        {
            // The dictionary is built only once. It stays in step with the list because Update
            // adds each new entry to both. After Clear it is empty rather than null, which matches
            // the empty list.
            if (dacLockInfoLookup != null) { return; }
            dacLockInfoLookup = new Dictionary<string, RowLockColumnInfo>();
            if (DacLockRows != null)
            {
                foreach (var dacLockInfo in DacLockRows)
                {
                    dacLockInfoLookup[dacLockInfo.RowId] = dacLockInfo;
                }
            }
        }
    }

    public class RowLockColumnInfo
    {
        public RowLockColumnInfo(string rowId)
        {
            this.RowId = rowId ?? throw new ArgumentNullException("rowId");
        }
        /// <summary>
        /// Parameterless constructor for XmlSerializer; RowId stays null until the rowId attribute
        /// is read.
        /// </summary>
        public RowLockColumnInfo()
        { }

        [XmlAttribute("rowId")]
        public string RowId { get; set; }

        [XmlArray("LockedColumnIds")]
        [XmlArrayItem("columnId")]
        public HashSet<string> LockedColumnIds { get; } = new HashSet<string>();

        [XmlArray("UnlockedColumnIds")]
        [XmlArrayItem("columnId")]
        public HashSet<string> UnlockedColumnIds { get; } = new HashSet<string>();

        [XmlElement("LockedTimespan")]
        public string LockedTimespan { get; set; }

        [XmlElement("UnlockedTimespan")]
        public string UnlockedTimespan { get; set; }
    }
}
