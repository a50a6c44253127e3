/*
 * Types for reading the first version of a serialized change list. The plan, change count and
 * per-row change lists are private JSON fields exposed read-only. Each ChangeVersion1 is a flat
 * record of public fields that serialize under their own names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public class ChangeListVersion1
    {
        /// <summary>
        /// Storage key for this version; ChangeList uses its own keys for later versions.
        /// </summary>
        public const string ChangeListKey = "CHANGELIST_KEY_V1";

        [JsonProperty]
        private string _plan;

        [JsonProperty]
        private int _changeCount;

        [JsonIgnore]
        public string Plan { get { return _plan; } }

        [JsonIgnore]
        public int ChangeCount { get { return this._changeCount; } }

        /// <summary>
        /// Maps a row key to that row's changes. The initializer leaves an empty map when the JSON
        /// has no rows property.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, List<ChangeVersion1>> rows = new Dictionary<string, List<ChangeVersion1>>();
        [JsonIgnore]
        public Dictionary<string, List<ChangeVersion1>> Rows { get { return this.rows; } }

        public ChangeListVersion1() { }
    }

    public class ChangeVersion1
    {
        /// <summary>
        /// Members are in the same order as the first nine members of Change.ChangeType, so their
        /// numeric values match.
        /// </summary>
        public enum ChangeType
        {
            gridCell, modeledCell, addSplit, deleteSplit, splitRow, addCellNote, deleteCellNote, parentRowUpdate, renameSplit
        };

        public ChangeType type;

        public string accId = null;
        public string acctSplitId = null;
        public string parentAccId = null;
        public string inputAccountId = null;
        public string accName = null;
        public string cellNoteText = null;
        public bool isSplit = false;
        public string plan = null;
        public string value = null;
        public string delta = null;
        public string origValue = null;

        public bool hasDriversDims => driversAndDimensions != null && driversAndDimensions.Count > 0;

        public Dictionary<string, string> driversAndDimensions = new Dictionary<string, string>();

        public string number = null;
        public int absoluteColumnIndex;

        public string rollupMode = null;

        public List<Slot> slots = null;

        /// <summary>
        /// These start at -1 unless the JSON supplies them, while absoluteColumnIndex and
        /// xlColumnOfChange start at 0.
        /// </summary>
        public int xlRow = -1;
        public int xlCol = -1;

        public int xlColumnOfChange;

        public ChangeVersion1() { }
    }
}
