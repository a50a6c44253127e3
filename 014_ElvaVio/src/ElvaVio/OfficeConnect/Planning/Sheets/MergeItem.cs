using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Represents a <see cref="Change"/> that can be merged with <see cref="ElvaVio.OfficeConnect.Planning.Sheets.SheetBeans.MergeResult"/>
    /// </summary>
    public class MergeItem
    {
        /// <summary>
        /// Gets or sets the current cell value.
        /// </summary>
        public string CurrentValue { get; set; }

        /// <summary>
        /// ID of the Current Cell Displayed Value.
        /// </summary>
        public string CurrentValueId { get; set; }

        /// <summary>
        /// Gets or sets the new cell value.
        /// </summary>
        public string NewValue { get; set; }

        /// <summary>
        /// ID of the New Cell Displayed Value.
        /// </summary>
        public string NewValueId { get; set; }

        /// <summary>
        /// ID of the Row.
        /// </summary>
        public string RowId { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="RowInfo"/>
        /// </summary>
        public RowInfo RowInfo { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="SheetBeans.Change"/>
        /// </summary>
        public Change Change { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="AccountTreeNode"/>.
        /// </summary>
        public AccountTreeNode Row { get; set; }

        /// <summary>
        /// Gets or sets <see cref="SheetBeans.Header"/>.
        /// </summary>
        public SheetBeans.Header Column { get; set; }

        /// <summary>
        /// Gets a value indicating whether to use server value.
        /// if true use server value else client value
        /// </summary>
        public bool UseServerValue { get; set; }

        /// <summary>
        /// Gets or sets the conflict type.
        /// </summary>
        public ChangeConflictType ConflictType { get; set; }

        /// <summary>
        /// How to display this value.
        /// </summary>
        public DisplayAsType DisplayAsType { get; set; }

        /// <summary>
        /// Gets the row text.
        /// </summary>
        public string RowText
        {
            get
            {
                // Modeled rows show the row number. Otherwise the row name is used, or for a row
                // that no longer exists, the split name from the row info.
                return UseRowIndexForRowName ? Row?.xlRow.ToString(System.Globalization.CultureInfo.CurrentCulture) : Row?.name ?? RowInfo.AccountSplitName;
            }
        }

        /// <summary>
        /// Gets the column text.
        /// </summary>
        public string ColumnText
        { 
            get
            {
                // Empty rather than null when the column no longer exists.
                return Column?.value ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the change type text.
        /// </summary>
        public string ChangeTypeText
        {
            get
            { 
                // Parent row updates show no type text; unknown types return null.
                switch (Change.type)
                {
                    case Planning.Sheets.Change.ChangeType.gridCell:
                        return Change.IsFormula ? Strings.ChangeTypeGridFormula : Strings.ChangeTypeGridCell;
                    case Planning.Sheets.Change.ChangeType.modeledCell:
                        return Strings.ChangeTypeModeledCell;
                    case Planning.Sheets.Change.ChangeType.addSplit:
                        return Strings.ChangeTypeAddSplit;
                    case Planning.Sheets.Change.ChangeType.deleteSplit:
                        return Strings.ChangeTypeDeleteSplit;
                    case Planning.Sheets.Change.ChangeType.splitRow:
                        return Strings.ChangeTypeSplitRow;
                    case Planning.Sheets.Change.ChangeType.addCellNote:
                        return Strings.ChangeTypeAddCellNote;
                    case Planning.Sheets.Change.ChangeType.deleteCellNote:
                        return Strings.ChangeTypeDeleteCellNote;
                    case Planning.Sheets.Change.ChangeType.parentRowUpdate:
                        return string.Empty;
                    case Planning.Sheets.Change.ChangeType.renameSplit:
                        return Strings.ChangeTypeRenameSplit;
                    default:
                        return null;
                } 
            }
        }

        /// <summary>
        /// translated error message
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether if row index is used as the row name.
        /// </summary>
        public bool UseRowIndexForRowName { get; set; }
    }
}
