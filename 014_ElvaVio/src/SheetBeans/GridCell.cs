/*
 * Represents one grid cell exchanged as JSON under opt-in serialization, so only members marked
 * JsonProperty are written or read. All styles live in one CellStyles value, which JSON sees as
 * the integer f and callers see as boolean properties. A cell is built either from a
 * whitespace-separated class string mapped through cellStyleMap or by Newtonsoft through the
 * JsonConstructor. Both paths end in Initialize.
 */
using ElvaVio.OfficeConnect.Planning.Sheets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SheetBeans
{
    // used to serialize to JSON, so capitals first letter
    [JsonObject(MemberSerialization.OptIn)]
    public class GridCell
    {
        public const string LockedStyle = "c_lck";
        public const string RollupStyle = "c_rlp";
        public const string ShadowStyle = "c_shd";

        /// <summary>
        /// The constructor turns a lookup miss into CellStyles.None, so tokens not listed here add
        /// no style.
        /// </summary>
        private static readonly Dictionary<string, CellStyles> cellStyleMap = new Dictionary<string, CellStyles>
        {
            {"c_act", CellStyles.Actuals},
            {"c_lck", CellStyles.Locked},
            { "c_rlp", CellStyles.Rollup},
            { "c_fx", CellStyles.Formula},
            { "c_drty", CellStyles.Dirty},
            { "c_nte", CellStyles.NoteCell},
            { "c_inv", CellStyles.Invalid},
            { "c_inv_direct", CellStyles.DirectlyInvalid},
            { "c_shd", CellStyles.ShadowVersion},
            { "c_bld", CellStyles.Bold},
            { "displayAs", CellStyles.Percentage},
        };

        /// <summary>
        /// Single store for every style bit; flags and the is properties all read and write this
        /// one value.
        /// </summary>
        [JsonIgnore] private CellStyles cellStyles;
        [JsonProperty("v"), DefaultValue("")] public string value { get; set; } = string.Empty;
        [JsonProperty(PropertyName = "sp")]
        public bool splitable;

        /// <summary>
        /// Has no JsonProperty, so opt-in serialization neither writes nor reads it.
        /// </summary>
        public string ValueId { get; set; } = string.Empty;

        /// <summary>
        /// The JSON number is cellStyles cast to int, which is the bitwise combination of the style
        /// flags that are set.
        /// </summary>
        [JsonProperty(PropertyName = "f")]
        public int flags
        {
            get
            {
                return (int)cellStyles;
            }
            private set
            {
                cellStyles = (CellStyles)value;
            }
        }

        [JsonProperty(PropertyName = "fx")]
        private string formulaIndex = "";
        public string fmlaNdx => this.formulaIndex;

        [JsonProperty(PropertyName = "nx")]
        private string noteIndex = "";
        public string nteNdx
        {
            get { return noteIndex; }
            set { noteIndex = value; }
        }


        [JsonProperty("_ndx")]
        public int Index { get; set; }
        /// <summary>
        /// One more than Index, so Index 0 gives Column 1.
        /// </summary>
        [JsonIgnore]
        public int Column { get { return Index + 1; } }
        [JsonIgnore]
        public bool IsShadow => this.cellStyles.HasFlag(CellStyles.ShadowVersion);
        /// <summary>
        /// The setter sets or clears only the Locked bit and keeps all other styles as they were.
        /// </summary>
        [JsonIgnore]
        public bool isLocked { get { return this.cellStyles.HasFlag(CellStyles.Locked); } set { this.cellStyles = value ? this.cellStyles | CellStyles.Locked : this.cellStyles & ~CellStyles.Locked; } }
        [JsonIgnore]
        public bool isBold { get { return this.cellStyles.HasFlag(CellStyles.Bold); } }
        [JsonIgnore]
        public bool isInvalid { get { return this.cellStyles.HasFlag(CellStyles.Invalid); } }
        [JsonIgnore]
        public bool isRollup { get { return this.cellStyles.HasFlag(CellStyles.Rollup); } }
        [JsonIgnore]
        public bool hasFormula { get { return this.cellStyles.HasFlag(CellStyles.Formula); } }
        [JsonIgnore]
        public bool isActuals { get { return this.cellStyles.HasFlag(CellStyles.Actuals); } }

        /// <summary>
        /// For cclass "c_lck c_bld foo", foo maps to None and the result is Locked | Bold. A null
        /// or empty cclass leaves classBits at 0.
        /// </summary>
        public GridCell(int ndx, string cclass, string value, string fmlaIndx, string nteNdx, bool splitable)
        {
            var classBits = 0;
            if (!string.IsNullOrEmpty(cclass))
            {
                // A null separator array makes Split break on whitespace, and RemoveEmptyEntries
                // drops the empty tokens that repeated spaces would give.
                classBits = (int)cclass.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(flag =>
                        {
                            CellStyles style;
                            return cellStyleMap.TryGetValue(flag, out style) ? style : CellStyles.None;
                        })
                        .Aggregate(CellStyles.None, (current, flag) =>
                        {
                            current = current | flag;
                            return current;
                        });
            }

            this.Initialize(ndx, classBits, value, fmlaIndx, nteNdx, splitable);
        }

        /// <summary>
        /// Newtonsoft matches these parameters to the JSON names through their JsonProperty
        /// attributes, so changing an attribute name changes what the constructor receives.
        /// </summary>
        [JsonConstructor]
        public GridCell([JsonProperty("_ndx")] int index, [JsonProperty("f")] int flags, [JsonProperty("v")] string value, [JsonProperty("fx")] string formulaIndex, [JsonProperty("nx")] string noteIndex, [JsonProperty("sp")] bool splitable)
        {
            this.Initialize(index, flags, value, formulaIndex, noteIndex, splitable);
        }

        /// <summary>
        /// Both constructors end here, so the normalizing below applies to parsed cells and built
        /// cells alike.
        /// </summary>
        private void Initialize(int index, int flags, string value, string formulaIndex, string noteIndex, bool splitable)
        {
            Index = index;
            // Null becomes empty and each newline becomes a space, so value is non-null after
            // construction.
            this.value = value?.Replace('\n', ' ') ?? string.Empty;
            this.flags = flags;
            // Empty index strings are stored as null, so fmlaNdx and nteNdx report null, not "",
            // when there is no index.
            this.formulaIndex = string.IsNullOrEmpty(formulaIndex) ? (string)null : formulaIndex;
            this.noteIndex = string.IsNullOrEmpty(noteIndex) ? (string)null : noteIndex;
            this.splitable = splitable;
        }

        /// <summary>
        /// Rollup cells count as locked too, even when the Locked bit is not set.
        /// </summary>
        public bool locked()
        {
            return this.isLocked || this.isRollup;
        }
    }
}
