/*
 * Represents one pending edit to a planning sheet row and is serialized with Newtonsoft.Json. A
 * change carries a type, new and original values and an optional cell note. Grid cells keep
 * per-column values in Slots, while modeled cells keep driver and dimension values keyed by column
 * id. Update folds a further edit into an existing change and picks the slot list or the map from
 * the change type.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Newtonsoft.Json;

    public class Change
    {
        public const string UnusedValue = null;

        /// <summary>
        /// The later names are aliases that share the numeric value of earlier members, so CELL and
        /// gridCell are the same value and compare as equal.
        /// </summary>
        public enum ChangeType
        {
            gridCell, modeledCell, addSplit, deleteSplit, splitRow, addCellNote, deleteCellNote, parentRowUpdate, renameSplit,
            multiCell, ValueChange, InputChange,
            CELL = gridCell, CELLNOTE = addCellNote, CELLNOTE_DELETE = deleteCellNote, DeleteSplit = deleteSplit, RenameSplit = renameSplit,
            // Later names: the row a split adds and the split a rename relabels get their names written.
            UPD_INPUT = addSplit, UPD_STYLE = renameSplit
        };

        /// <summary>
        /// Include keeps the type in the JSON even when it is gridCell, the enum default, if the
        /// serializer is set to skip default values.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public ChangeType type;

        [JsonProperty("cellNoteText")]
        public string CellNoteText { get; set; }

        public string value;



        [JsonProperty("origValue")]
        public string OriginalValue { get; set; }

        [JsonIgnore]
        public bool IsFormula { get; set; }

        public ColumnId ColumnId { get; set; }

        [JsonProperty("slots")]
        public Collection<Slot> Slots { get; private set; }

        [JsonIgnore]
        public bool HasDriversDims => DriversAndDimensions != null && DriversAndDimensions.Count > 0;

        [JsonProperty("driversAndDimensions")]
        public Dictionary<string, CellChangeValue> DriversAndDimensions { get; } = new Dictionary<string, CellChangeValue>();

        /// <summary>
        /// DefaultValue marks "0" as the default, so a serializer that skips defaults omits
        /// RollupMode when it is "0". Every public constructor sets it to "0".
        /// </summary>
        [DefaultValue("0")]
        [JsonProperty("rollupMode")]
        public string RollupMode { get; set; } = "0";

        private Change() { }

        /// <summary>
        /// Copies the sequence into a new collection, so later changes to the caller's sequence do
        /// not reach this change. A null sequence throws.
        /// </summary>
        public Change(ChangeType changeType, IEnumerable<Slot> slots)
                : this(null, null, null, null, null, changeType)
        {

            if (slots == null)
            {
                throw new ArgumentNullException(nameof(slots));
            }

            Slots = new Collection<Slot>(slots.ToList());
        }

        public Change(ChangeType changeType)
            : this(null, null, null, null, null, changeType) { }

        /// <summary>
        /// Slots stays null here; only the slots constructor or a gridCell Update creates it. A
        /// null driverIds keeps the empty dictionary from the initializer; otherwise the caller's
        /// dictionary instance is stored.
        /// </summary>
        public Change(Dictionary<string, CellChangeValue> driverIds, string value, string originalValue,  ColumnId columnId, string cellNoteText, ChangeType changeType)
        {
            this.value = value;
            OriginalValue = originalValue;
            ColumnId = columnId;
            type = changeType;
            if (driverIds != null)
            {
                DriversAndDimensions = driverIds;
            }
            CellNoteText = cellNoteText;
            RollupMode = "0";
        }

        /// <summary>
        /// Expects Slots to exist already, created by the slots constructor or by a gridCell
        /// Update.
        /// </summary>
        public void RemoveSlot(Slot slot)
        {
            Slots.Remove(slot);
        }

        /// <summary>
        /// For modeledCell, stores the value under the column id's Value and replaces any earlier
        /// entry; nothing happens when the column or its Value is null. For gridCell, overwrites
        /// the value of the slot with the same column id, or else appends a new slot. Other change
        /// types are ignored.
        /// </summary>
        public void Update(ColumnId columnId, CellChangeValue value, ChangeType changeType)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            if (changeType == ChangeType.modeledCell)
            {
                var columnIdValue = columnId?.Value;
                if (columnIdValue != null)
                {
                    DriversAndDimensions[columnIdValue] = value;
                }
            }
            else if (changeType == ChangeType.gridCell)
            {
                if (Slots == null)
                {
                    Slots = new Collection<Slot>();
                }

                Slot slot = Slots.FirstOrDefault(s => s.ColumnId == columnId);
                if (slot != null)
                {
                    slot.value = value.New;
                }
                else
                {
                    Slots.Add(new Slot(value.New, columnId, null));
                }
            }
        }
    }
}
