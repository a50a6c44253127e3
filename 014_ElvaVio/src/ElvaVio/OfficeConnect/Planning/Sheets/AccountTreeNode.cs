using System;
using System.ComponentModel;
using System.Globalization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;

using Newtonsoft.Json;
#pragma warning disable 612

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// One worksheet row held as a first-child/next-sibling tree node; its kind (total, split,
    /// group and so on) is fixed by the account id prefix when it is constructed.
    /// </summary>
    public class AccountTreeNode
    {
        /// <summary>
        /// Marks parentIndex when there is no parent, so it never collides with a real index, which
        /// starts at 1 after rebuildIndex.
        /// </summary>
        public static readonly int InvalidIndex = Int32.MinValue;

        public const string AccountTreeNodeKeyCurrent = "ACCOUNT_TREE_NODES_V2";
        public const string AccountTreeNodeVersion1 = "ACCOUNT_TREE_NODES";

        /// <summary>
        /// Short JSON property names keep the saved payload small; renaming any of them breaks
        /// reading rows saved earlier.
        /// </summary>
        [JsonProperty(PropertyName = "_n")]
        private string _name = "";
        [JsonIgnore]
        public string name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// The plan name, shown in the tooltip.
        /// </summary>
        [JsonProperty(PropertyName = "_p")]
        [DefaultValue("")]
        public string PlanName { get; set; } = string.Empty;
        /// <summary>
        /// the associated plan id
        /// </summary>
        public string PlanId { get; set; }=string.Empty;

        /// <summary>
        /// -1 means not yet placed; the head node keeps -1, and a child gets its parent's level
        /// plus one.
        /// </summary>
        [JsonProperty(PropertyName = "_l")]
        public int level = -1;

        /// <summary>
        /// Rebuilt as 1, 2, 3… in traversal order by AccountTree.rebuildIndex, so it is only stable
        /// until the next insert or delete.
        /// </summary>
        [JsonProperty(PropertyName = "_i")]
        public int index = -1;   // index into account_tree

        public string acctId { get { return _acctId; } }
        [JsonProperty(PropertyName = "_aid")]
        readonly string _acctId;

        /// <summary>
        /// The worksheet row; rebuildIndex sets it to the first row plus the position, so index 1
        /// sits on the first row.
        /// </summary>
        [JsonProperty(PropertyName = "_xr")]
        public int xlRow = -1;
        [JsonProperty(PropertyName = "_xc")]
        [DefaultValue(1)]
        public readonly int xlColumn = 1;

        [JsonProperty(PropertyName = "_dr", ItemIsReference = false)]
        public SheetBeans.GridCell[] dataRow { get; set; }

        [JsonIgnore]
        public bool IsTotal { get { return _isTotal; } }
        [JsonProperty(PropertyName = "_tr")]
        readonly bool _isTotal = false;

        [JsonIgnore]
        public bool stGroupRow { get { return _stGroupRow; } }
        [JsonProperty(PropertyName = "_stgr")]
        readonly bool _stGroupRow = false;

        [JsonProperty(PropertyName = "_fc")]
        AccountTreeNode m_firstChild = null;
        /// <summary>
        /// The setter only fills an empty slot and quietly ignores a second assignment; use
        /// setFirstChildOk to replace or clear a child.
        /// </summary>
        [JsonIgnore]
        public AccountTreeNode FirstChild
        {
            get
            {
                return m_firstChild;
            }
            set
            {
                if (m_firstChild == null)
                {
                    m_firstChild = value;
                }
            }
        }


        /// <summary>
        /// Keeps the edit permission given at construction so restoreCanEditAttribute can undo
        /// temporary CanEdit changes.
        /// </summary>
        [JsonProperty(PropertyName = "_ceo")]
        public readonly bool canEditRowOrig = true;   // stays const, so we know what can be edited
        [JsonProperty(PropertyName = "_ce")]
        private bool canEdit = true;

        [JsonIgnore]
        public bool IsSplit { get { return _isSplit; } }
        [JsonProperty(PropertyName = "_iss")]
        readonly bool _isSplit = false;

        [JsonProperty(PropertyName = "_gr")]
        readonly bool _groupRow = false;

        public bool groupRow { get { return _groupRow; } }

        [JsonProperty(PropertyName = "_tfgr")]
        private readonly bool _totalForGroupRow = false;
        [JsonIgnore]
        public bool totalForGroupRow
        {
            get { return _totalForGroupRow; }
        }

        [JsonProperty(PropertyName = "_tfcs")]
        readonly bool _totalForCubeSheet = false;

        [JsonIgnore]
        public bool totalForCubeSheet { get { return _totalForCubeSheet; } }

        /// <summary>
        /// Not serialized; parent and parentIndex must be set again after the tree is read back
        /// from JSON.
        /// </summary>
        private int m_parentIndex = InvalidIndex;

        [JsonIgnore]
        public bool CanEdit
        {
            get
            {   
                return this.canEdit;
            }

            set
            {
                this.canEdit = value; 
            }
        }

        /// <summary>
        /// Represents the row's permissions as lock code value
        /// </summary>
        [JsonProperty(PropertyName = "_lr")]
        public LockCode LockCode { get; set; }

        /// <summary>
        /// Returns true if the row has any lock code other than unlocked, false otherwise
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return LockCode != LockCode.Unlocked;
            }
        }

        /// <summary>
        /// Indicates whether the row can be split on a standard sheet.
        /// </summary>
        [JsonProperty(PropertyName = "canAddSplit")]
        public bool CanAddSplitOnStandardSheet { get; private set; }

        /// <summary>
        /// Is this row representing a contra account?
        /// </summary>
        [JsonProperty(PropertyName = "isContra")]
        public bool IsContra { get; private set; }

        /// <summary>
        /// Indicates whether the row can be split into multiple sub-rows on a modeled sheet.
        /// </summary>
        [JsonProperty(PropertyName = "canSplitRow")]
        public bool CanSplitRowOnModeledSheet { get; private set; }

        /// <summary>
        /// Identifies whether child rows can be deleted on a modeled sheet.
        /// </summary>
        [JsonProperty(PropertyName = "canDeleteSplit")]
        public bool? CanDeleteSplitRowOnModeledSheet { get; private set; }

        /// <summary>
        /// On the standard sheet, how should this account be displayed.
        /// </summary>
        [JsonProperty(PropertyName = "_dat")]
        public DisplayAsType DisplayAsType { get; set; }


        /// <summary>
        /// Cell notes can be added if the row is unlocked, locked general, a journal entry version
        /// or read only by user access permissions.
        /// </summary> 
        [JsonIgnore]
        public bool CanAddCellNotes
        {
            // Every other lock code rules out cell notes.
            get
            {
                return
                    // Case 1: Row is unlocked; 
                    this.LockCode == LockCode.Unlocked
                    // Case 2:  Row is locked general
                    || this.LockCode == LockCode.LockedGeneral
                    // Case 3: Row is a journal entry version
                    || this.LockCode == LockCode.JournalEntryVersion
                    // Case 4: if user has read only access to row, we can add cell notes to that row too
                    || this.LockCode == LockCode.UserAccessPermissionsReadOnly
                    ;
            }
        }

        // child references
        [JsonIgnore]
        public AccountTreeNode nexSibling
        {
            get { return m_nextSibling; }
            set { m_nextSibling = value; }
        }
        [JsonProperty(PropertyName = "_ns")]
        AccountTreeNode m_nextSibling = null;

        // non-JSon convenience members, they come from the AccountTree and need to be patched
        // up if the object is re-hydrated from JSon

        public int parentIndex
        {
            get { return m_parentIndex; }
            set { m_parentIndex = value; }
        }

        [JsonProperty(PropertyName = "_cn")]
        readonly bool _cellNotes = false;

        [JsonIgnore]
        public bool head
        {
            get
            {
                // Only the node built by createHead is named "HEAD"; AccountTree's constructor
                // relies on this to check its head.
                return name.Equals("HEAD");
            }
        }
        public AccountTreeNode parent
        {
            get
            {
                return m_parent;
            }
            set
            {
                m_parent = value;
                // Copies the parent's index at this moment; it goes stale once rebuildIndex
                // renumbers the parent, until parent is assigned again.
                m_parentIndex = (m_parent == null) ? InvalidIndex : m_parent.index;
            }
        }
        [JsonProperty(PropertyName = "_ins")]
        public bool isNextSibling = false;
        [JsonProperty(PropertyName = "_ifc")]
        public bool isFirstChild = false;
        AccountTreeNode m_parent;
        [JsonIgnore]
        public bool cellNotes
        {
            get { return _cellNotes; }
        }

        [JsonIgnore]
        public bool HasChild
        {
            get { return FirstChild != null; }
        }

        [JsonIgnore]
        public bool ChildSplit
        {
            get
            {
                // True only for a split leaf directly under a split parent.
                return parent != null && parent._isSplit && _isSplit && FirstChild == null;
            }
        }

        public AccountTreeNode()
        {
        }
        /// <summary>
        /// Builds the head: it has no account id, keeps level and index at -1, is never editable,
        /// and is stored under index -1.
        /// </summary>
        private AccountTreeNode(AccountTree tree, string name)
        {
            this._name = name;
            tree.saveNode(index, this);
            this.canEditRowOrig = false;
        }
        public AccountTreeNode(AccountTree tree, AccountTreeNode parent, string name, int level, int index, int xlRow, int xlCol,
            SheetBeans.GridCell[] dataRow, string acctId, bool cellNotes, bool canEditRow, string planName,
            bool canAddSplitOnStandardSheet, bool canSplitRowOnModeledSheet, bool? canDeleteSplitRowOnModeledSheet, bool isContra)
            : this(tree, parent, name, level, index, xlRow, xlCol, dataRow, acctId, cellNotes, canEditRow, planName,
            canAddSplitOnStandardSheet, canSplitRowOnModeledSheet, canDeleteSplitRowOnModeledSheet)
        {
            this.IsContra = isContra;
        }

        public AccountTreeNode(AccountTree tree, AccountTreeNode parent, string name, int level, int index, int xlRow, int xlCol,
            SheetBeans.GridCell[] dataRow, string acctId, bool cellNotes, bool canEditRow, string planName,
            bool canAddSplitOnStandardSheet, bool canSplitRowOnModeledSheet, bool? canDeleteSplitRowOnModeledSheet)
        {
            if (tree == null)
            {
                throw new ArgumentNullException("tree");
            }

            if (acctId == null)
            {
                throw new ArgumentNullException("acctId");
            }

            // A row whose id is "A" plus the grid's input account id also counts as a total.
            string rowId = "A" + tree.grid.InputAccountId;
            this._name = name;
            this.PlanName = planName;
            this.parent = parent;
            this.level = level;
            this.index = index;
            this.xlRow = xlRow;
            this.xlColumn = xlCol;
            this.dataRow = dataRow;
            this._acctId = acctId;
            this.CanAddSplitOnStandardSheet = canAddSplitOnStandardSheet;
            this.CanSplitRowOnModeledSheet = canSplitRowOnModeledSheet;
            this.CanDeleteSplitRowOnModeledSheet = canDeleteSplitRowOnModeledSheet;

            // The order of these checks matters: "T_A", "T_P" and "T_-P" must be tested before
            // "T_G" and "T_", and "S_G" before "S", because the first match wins. For example,
            // "S_G1" is a standard group row, not a split.
            if (
                   acctId.StartsWith("T_A", StringComparison.Ordinal) ||
                   acctId.StartsWith("T_P", StringComparison.Ordinal) ||
                   acctId.StartsWith("T_-P", StringComparison.Ordinal) ||
                   acctId.Equals(rowId, StringComparison.Ordinal)
                )
            {
                _isTotal = true;
            }
            else if (acctId.StartsWith("S_G", StringComparison.Ordinal))
            {
                _stGroupRow = true;
            }
            else if (acctId.StartsWith("S", StringComparison.Ordinal))
            {
                _isSplit = true;
            }
            else if (acctId.StartsWith("G", StringComparison.Ordinal))
            {
                _groupRow = true;
            }
            else if (acctId.StartsWith("T_G", StringComparison.Ordinal))
            {
                _totalForGroupRow = true;
            }
            else if (acctId.StartsWith("T_", StringComparison.Ordinal))
            {
                _totalForCubeSheet = true;
            }

            // Throws if a node already sits at this index, so callers clear the tree's indices
            // before creating a node at a reused position.
            tree.saveNode(index, this);
            this._cellNotes = cellNotes;
            // Both the current flag and the original flag start from the same value.
            this.CanEdit = this.canEditRowOrig = canEditRow; // always leave flag alone 
        }

        public AccountTreeNode setFirstChildOk(AccountTreeNode newChild)
        {
            m_firstChild = newChild;
            return newChild;
        }
        public AccountTreeNode setNextSiblingOk(AccountTreeNode nextSibling)
        {
            m_nextSibling = nextSibling;
            // Returns the newly stored sibling, which may be null.
            return nexSibling;
        }

        public static AccountTreeNode createHead(AccountTree tree, String name)
        {
            if (tree == null)
            {
                throw new ArgumentNullException("tree");
            }

            return new AccountTreeNode(tree, name);
        }
        public void restoreCanEditAttribute()
        {
            // Resets any CanEdit change made since construction.
            CanEdit = canEditRowOrig;
        }        

        public override string ToString()
        {
            // The name is left out of the output on purpose; "*suppressed*" is printed in its
            // place.
            return String.Format(CultureInfo.InvariantCulture, "{0,20} level[{1,5}] ndx[{2,5}] xlR[{3,5}] xlC[{4,5}] rowid[{5,6}] totalRow[{6,5}] stGroup[{7,5}] isSplit[{8,5}] totalForGroupRow[{9,5}] cellNodes[{10,5}] canEdit[{11,5}]",
                "*suppressed*", level, index, xlRow, xlColumn, acctId, _isTotal, _stGroupRow, _isSplit, _totalForGroupRow, _cellNotes, CanEdit);
        }

        /// <summary>
        /// Rename an existing split row's label
        /// </summary>
        /// <param name="newName">The new label, which can be an empty string or null (in which case it will be treated as an empty string).</param>
        /// <exception cref="System.InvalidOperationException">Thrown if node is not a split.</exception>
        public void RenameSplit(string newName)
        {
            if (!this.IsSplit)
            {
                throw new InvalidOperationException("Account is not a split.");
            }

            // A null name is stored as an empty string so that name.Equals and Contains calls
            // never see null.
            this._name = newName ?? String.Empty;
        }

        /// <summary>
        /// Applies cell flags from another node's row of the same length
        /// </summary>
        /// <param name="source">Source node to take flags from</param>
        public void clonePermissionsFrom(AccountTreeNode source)
        {
            // Rows are only merged when both are present and the same length; otherwise nothing
            // changes.
            if(source != null && source.dataRow != null && this.dataRow != null && 
                source.dataRow.Length == this.dataRow.Length)
            {
                for(int i = 0; i < this.dataRow.Length; i++)
                {
                    SheetBeans.GridCell curCell = this.dataRow[i];
                    
                    if(curCell != null && source.dataRow[i] != null)
                    {
                        int newFlagValue = 0;
                        bool sourceLocked = source.dataRow[i].isLocked;
                        bool cloneLocked = this.dataRow[i].isLocked;

                        // Keep destination cell flags unless only the destination cell is locked
                        if((!cloneLocked && !sourceLocked) || (!cloneLocked && sourceLocked) || (cloneLocked && sourceLocked))
                        {
                            newFlagValue = this.dataRow[i].flags;
                        }
                        else
                        {
                            newFlagValue = source.dataRow[i].flags;
                        }

                        // The cell is replaced rather than changed, copying every other field from
                        // the destination and only changing the flags.
                        this.dataRow[i] = new SheetBeans.GridCell(curCell.Index, newFlagValue, curCell.value, curCell.fmlaNdx, curCell.nteNdx, curCell.splitable)
                        {
                            ValueId = curCell.ValueId
                    };
                    }
                }
            }
        }

        /// <summary>
        /// A comma-separated account id gives one element per dimension; an id with no comma gives
        /// a one-element array.
        /// </summary>
        public string[] getRowDimValues()
        {
            // parse up _acctId here, return back an array of all the elements
            return this._acctId.Split(new Char[] { ',' });
        }
    }
}
