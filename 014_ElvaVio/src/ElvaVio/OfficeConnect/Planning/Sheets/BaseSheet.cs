/*
 * Maps worksheet cells to the planning sheet model and builds sheet behaviour on that mapping.
 * Excel rows and columns become account tree nodes, column ids, headers and grid cells through the
 * HeaderRow, FirstColumn and FirstDataColumn offsets. On top of that mapping the class builds the
 * row info used for server calls, turns cell edits into change list entries and timeslots, checks
 * typed values against driver, grid and dimension column rules, and decides read-only state.
 * Dimension cells whose attributes narrow their value list get filtered lists from the adaptive
 * client, which are cached in the sheet model or reused through the validation assigner. Formula
 * text for a cell is fetched by a delayed, cancelable task and cached by formula index.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.AccountSplit;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static SheetBeans.Header;
using DimensionValue = ElvaVio.Planning.Client.ExcelPlanning.DimensionValue;
using Dimension = ElvaVio.Planning.Client.ExcelPlanning.Dimension;
using ClientDimensionValue = ElvaVio.Planning.Client.DimensionValue;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Derived sheets supply the layout offsets, the sheet model, the account tree and the change
    /// operations. The helpers in this class only compute positions and decisions from those
    /// members, so the offsets must agree with how the derived sheet writes the grid to the
    /// worksheet.
    /// </summary>
    public abstract class BaseSheet : ISheet
    {
        /// <summary>
        /// Holds the cell of the newest formula request. A delayed request fetches only if this
        /// still equals its own cell. The field is reset to Empty once a formula has been fetched
        /// and cached.
        /// </summary>
        private CellAddress cellAddressWithPendingFormulaRetrieval;

        /// <summary>
        /// Token source of the newest formula request. Each new request cancels it first, so an
        /// earlier request still waiting in its delay ends as canceled.
        /// </summary>
        private CancellationTokenSource getFormulaCancellationTokenSource;

        /// <summary>Column index that indicates a column was not found.</summary>
        public const int InvalidColumnIndex = -1;

        /// <summary>
        /// Milliseconds a delayed formula request waits before it calls the server. If the
        /// selection moves to another cell within this window, the earlier request is canceled
        /// before it fetches anything.
        /// </summary>
        private const int DelayForFormulaRetrieval = 300;

        /// <summary>
        /// Gets and sets session information.
        /// </summary>
        public abstract ISessionInformation SessionInformation { get; }

        /// <summary>
        /// Gets or sets editable mode.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets whether cell notes can be added.
        /// </summary>
        public bool CanAddCellNotes { get; set; }

        /// <summary>
        /// Gets or sets cube metadata model.
        /// </summary>
        public CubeSheetBeans.CubeMetaDataModel cubeMetaDataModel { get; set; }

        /// <summary>
        /// Gets or sets cube view state.
        /// </summary>
        public CubeViewStateWrapper CubeViewState { get; set; }

        /// <summary>
        /// Gets and sets the selected sheet view mode.
        /// </summary>
        public abstract ViewMode ViewByMode { get; set; }

        /// <summary>
        /// Gets and sets the sheet structure sheet's view state.
        /// </summary>
        public ViewState ViewState { get; set; }

        /// <summary>Gets the selected account.</summary>
        public abstract string theSelectedAccount { get; set; }

        /// <summary>Gets the selected instance code.</summary>
        public abstract string InstanceCode { get; set; }

        /// <summary>Gets the selected level.</summary>
        public abstract string theSelectedLevel { get; set; }

        /// <summary>Gets the selected version.</summary>
        public abstract string theSelectedVersion { get; set; }

        /// <summary>Gets the selected sheet.</summary>
        public abstract string theSelectedSheet { get; set; }

        /// <summary>Gets the selected assumption.</summary>
        public abstract string theSelectedAssumption { get; set; }

        /// <summary>Gets the serial ID.</summary>
        public virtual string SerialId { get; set; }

        /// <summary>Indicates if cell-level edits are consistent with the latest modelresults.jsonz.</summary>
        public bool HasCurrentSerialId { get; set; } = true;

        /// <summary>Gets the sheet's account tree.</summary>
        public abstract AccountTree AccountTree { get; }

        public abstract void ApplyRowFormatting(int rowIndex);

        public abstract int FirstColumn { get; }

        public abstract int FirstRow { get; }

        public abstract int HeaderRow { get; }

        public abstract int FirstDataRow { get; }

        public abstract int FirstDataColumn { get; }

        public abstract string LevelId { get; }

        public abstract APSheetType PlanningSheetType { get; }

        public abstract string SelectedCellValue { get; }

        public abstract AccountTreeNode SelectedRow { get; }

        public abstract string SheetId { get; }

        public abstract SheetBeans.SheetBean SheetModel { get; }

        public abstract AccountSplitController SplitController { get; }

        public abstract ElvaVio.Planning.Client.Version Version { get; }

        public abstract string VersionId { get; }

        public abstract bool IsInEditMode { get; }

        public abstract CellValueUpdateResponse BatchChange(Action action);

        public abstract void AddChange(string rowId, RowInfo rowInfo, Change change);

        public abstract void UpdateChange(Change chg, ColumnId columnId, CellChangeValue value, Change.ChangeType changeType);

        public abstract void CellUpdated(string row, string col, string finalValue, bool blankValue, double value, bool isNumeric, Dimension dimension);

        public abstract bool IsSessionActive();

        public abstract int? GetExcelRowNumber(string rowId);

        public abstract void InvalidateModelSerialId();

        public abstract void ClearData(AccountTreeNode node);

        public abstract void DeleteRow(int rowIndex);

        public abstract void GroupAccounts();

        public abstract void InsertRow(int rowIndex);

        public abstract bool IsCellInDataRange(CellAddress cell);

        public abstract void PersistAccountTree();

        public abstract void PopulateRow(AccountTreeNode node, IEnumerable<Cell> cells, Change.ChangeType changeType);

        public abstract void AddNote(CellAddress cell, string note);

        public abstract void DeleteNote(CellAddress cell);

        public abstract PlanningCell GetPlanningCell(CellAddress cell);

        public abstract SheetChangeController SheetChangeController { get; }

        public abstract ModelSheetController CreateModelSheetController();

        public abstract ElvaVio.Planning.Client.Level GetLevelById(string levelId);

        public abstract string GetLevelId(CellAddress cellAddress);

        public abstract string GetCellValueId(CellAddress cellAddress);

        public abstract string GetCellValueId(int row, ColumnId columnId);

        public abstract ElvaVio.Planning.Client.Level SelectedLevel { get; }

        public abstract void PostProcessRow(AccountTreeNode row);

        /// <summary>Gets the list of pending changes on the sheet.</summary>
        public ChangeList ChangeList { get; protected set; } = new ChangeList();

        /// <summary>Range index that defines the top of the modeled columns. <see cref="InvalidColumnIndex" /> indicates there are no modeled columns.</summary>
        public int CoarsestStratumId { get; set; }

        /// <summary><c>true</c> if the plan data was truncated (EntitlementsGridSplit permission is disabled); otherwise <c>false</c>.</summary>
        public bool TruncationEnabled { get; private set; }

        /// <summary>Range index that defines the bottom of the modeled columns. <see cref="InvalidColumnIndex" /> indicates there are no modeled columns.</summary>
        public int FinestStratumId { get; set; }

        /// <summary>Returns <c>Total splits in subtrees</c></summary>
        public int TruncatedSplitsCount { get; private set; }

        /// <summary>Returns <c>Filtered splits in subtrees</c></summary>
        public int FilteredSplitsCount { get; private set; }

        /// <summary>Gets whether the dimensions on the current sheet have been changed.</summary>
        public bool DimensionsChanged { get; set; }

        /// <summary> Represents default value for <see cref="IsDisableAddRowPerDac"/>  <c><value>false</value></c></summary>
        public virtual bool IsDisableAddRowPerDac { get; private set; } = false;

        /// <summary>
        /// Adds the specified hidden attribute columns based on the info in <paramref name="cellPairs"/>.
        /// </summary>
        /// <param name="assigner">An instance that updates the underlying worksheet with the validation.</param>
        /// <param name="cellPairs">Dimension/driver cells and their corresponding dimension.</param>
        public void UpdateDimensionLists(IValidationListAssigner assigner, IEnumerable<Tuple<Cell, Dimension>> cellPairs)
        {
            // Checks the assigner before any pair is read, so a null assigner throws without
            // touching the sheet.
            if (assigner == null)
            {
                throw new ArgumentNullException("assigner");
            }

            // Only pairs whose dimension links to another dimension are handled. The linked id
            // names the target dimension, whose column on the same row gets a narrowed value list.
            foreach (Tuple<Cell, Dimension> cellPair in cellPairs.Where(c => c.Item2 != null && c.Item2.LinkedDimensionId != 0))
            {
                // This is the target dimension's id, not the id of the edited dimension.
                int dimensionId = cellPair.Item2.LinkedDimensionId;

                CellAddress dimensionCellAddress = this.GetCellAddress(cellPair.Item1);
                // Gathers the values of every attribute column on this row that links to the same
                // target. For example, attributes 7 and 9 both linked to dimension 12 could yield
                // value ids 40 and 55. The result is an iterator, so each later enumeration reads
                // the cells again.
                IEnumerable<int> linkedAttributeIds = GetLinkedAttributeIds(dimensionCellAddress.Row, SheetModel.dimensions.Values.Where(d => d.LinkedDimensionId == dimensionId));

                Dimension dimension;
                // A missing target dimension skips only this pair; later pairs are still
                // processed.
                if (!SheetModel.dimensions.TryGetValue(dimensionId, out dimension))
                {
                    Logger.WriteInformation("Sheet does not contain dimension with ID: {0}", dimensionId);
                    continue;
                }

                // Dimension column ids are "dim" followed by the invariant id, so dimension 12
                // maps to "dim12".
                ColumnId dimensionColumnId = new ColumnId("dim" + dimensionId.ToString(CultureInfo.InvariantCulture));
                SheetBeans.Header header = this.GetGridCellHeader(dimensionColumnId);
                // A hidden target column gets neither a change entry nor a validation list. A
                // header that is not found returns null and is then dereferenced here.
                if (header.IsHiddenColumn)
                {
                    continue;
                }

                // The target cell is on the edited cell's worksheet row, in the target dimension's
                // column.
                CellAddress attributeCellAddress = new CellAddress(dimensionCellAddress.Row, GetExcelColumnIndex(dimensionColumnId));

                // Records the target cell as a modeled-cell change. The row id comes from the
                // edited cell's coordinate, not from the tree lookup.
                this.UpdateChangeList(attributeCellAddress, dimension, cellPair.Item1.Coordinate.Row, dimensionColumnId);

                // Runs after the change entry so the cell's list is narrowed by the attribute
                // values just gathered.
                this.UpdateValidationRange(attributeCellAddress, dimension, linkedAttributeIds, assigner);
            }
        }

        /// <summary>
        /// For each attribute dimension, yields one value id or nothing. It prefers the id stored
        /// for the cell and falls back to resolving the displayed text by code. Zero ids mean blank
        /// and are skipped.
        /// </summary>
        private IEnumerable<int> GetLinkedAttributeIds(int rowIndex, IEnumerable<Dimension> dimensionAttributes)
        {
            foreach (Dimension dim in dimensionAttributes)
            {
                ColumnId linkedAttributeColumnId = new ColumnId("dim" + dim.Id.ToString(CultureInfo.InvariantCulture));
                // The id stored for this row and column. When it parses as an integer, the
                // worksheet text is not consulted.
                string dimensionValueId = GetCellValueId(rowIndex, linkedAttributeColumnId);
                int parsedDimensionValueId;
                if (!string.IsNullOrEmpty(dimensionValueId) && int.TryParse(dimensionValueId, out parsedDimensionValueId))
                {
                    // A stored "40" yields 40, while a stored "0" is treated as blank and yields
                    // nothing.
                    if (parsedDimensionValueId != 0)
                    {
                        yield return parsedDimensionValueId;
                    }
                }
                else
                {
                    // No numeric id is stored, so the displayed text is used instead. Hidden
                    // attribute columns are skipped because their text is not shown on the
                    // worksheet.
                    SheetBeans.Header linkedAttributeColumnHeader = GetGridCellHeader(linkedAttributeColumnId);
                    if (linkedAttributeColumnHeader != null && linkedAttributeColumnHeader.IsHiddenColumn)
                    {
                        continue;
                    }

                    int excelColumnIndex = GetExcelColumnIndex(linkedAttributeColumnId);
                    PlanningCell planningCell = GetPlanningCell(new CellAddress(rowIndex, excelColumnIndex));
                    
                    // Looks up dimension value ids whose code equals the text in the cell.
                    var dimValueIds = dim.GetDimensionValueIdsByCode(planningCell.StringValue);

                    // A code shared by several values cannot pick one id, so enumeration throws.
                    // The exception surfaces wherever the caller enumerates the result.
                    if (dimValueIds.HasMoreThanOneItem())
                    {
                        throw new InvalidOperationException("Multiple dimension values found for string value.");
                    }

                    // SingleOrDefault gives 0 when nothing matched, so an unknown or blank code
                    // adds no id.
                    int dimensionValueIdResultSet = dimValueIds.SingleOrDefault();
                    if (dimensionValueIdResultSet != 0)
                    {
                        yield return dimensionValueIdResultSet;
                    }
                }
            }
        }

        /// <summary>
        /// Generates a key to be used for storing attribute values in <see cref="APSheetModel.FilteredDimensions" />.
        /// </summary>
        /// <param name="dimensionId"></param>
        /// <param name="linkedAttributeIds"></param>
        /// <returns>The generated key.</returns>
        public static string GenerateFilteredDimensionKey(int dimensionId, IEnumerable<int> linkedAttributeIds)
        {
            // Rejecting an empty list keeps at least one attribute part in every key.
            if (linkedAttributeIds.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", "linkedAttributeIds");
            }

            const string delimiter = "_";
            // Dimension 12 with attributes 40 and 55 gives the key "12_40_55".
            return dimensionId.ToString(CultureInfo.InvariantCulture) + delimiter + string.Join(delimiter, linkedAttributeIds.Select(a => a.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Builds a CellChangeValue for a dimension cell. It pairs the value id held in the grid
        /// model for the row with the value id of the code now shown in the worksheet cell.
        /// </summary>
        private void UpdateChangeList(CellAddress dimensionCellAddress, Dimension dimension, string rowId, ColumnId dimensionColumnId)
        {
            PlanningCell dimensionPlanningCell = this.GetPlanningCell(dimensionCellAddress);
            IEnumerable<int> formulaDimensionValueIds = dimension.GetDimensionValueIdsByCode(dimensionPlanningCell.StringValue);
            // Takes the first id matching the cell text as an invariant string, or null when no
            // value has that code.
            string dimensionValueIdFormulaValue = formulaDimensionValueIds.IsNullOrEmpty() ? null : formulaDimensionValueIds.First().ToString(CultureInfo.InvariantCulture);
            // If the row already has a modeled-cell change, this column is added to it. Otherwise
            // a new change is created, so a row keeps a single modeled-cell change.
            Change change = this.ChangeList.findModeledCellChange(rowId);
            SheetBeans.GridCell dimensionGridCell = this.GetGridCell(rowId, dimensionColumnId);
            // A missing or empty grid value is looked up as the blank dimension code, so it
            // resolves to the blank value's id if one exists.
            string dimensionGridCellValue = string.IsNullOrEmpty(dimensionGridCell?.value) ? Strings.BlankDimensionValue : dimensionGridCell.value;
            IEnumerable<int> gridDimensionValueIds = dimension.GetDimensionValueIdsByCode(dimensionGridCellValue);
            string dimensionValueIdGridCellValue = gridDimensionValueIds.IsNullOrEmpty() ? null : gridDimensionValueIds.First().ToString(CultureInfo.InvariantCulture);
            CellChangeValue cellChangeValue = new CellChangeValue(dimensionValueIdGridCellValue, dimensionValueIdFormulaValue);
            if (change != null)
            {
                this.UpdateChange(change, dimensionColumnId, cellChangeValue, Change.ChangeType.modeledCell);
            }
            else
            {
                // The new change's cell map is keyed by the column id value, for example "dim12".
                var changedCells = new Dictionary<string, CellChangeValue> { { dimensionColumnId.Value, cellChangeValue } };

                RowInfo rowInfo;

                // Only the row info is needed here; the returned row id is ignored because rowId
                // is already known.
                this.GetRowInfo(this.SessionInformation, dimensionCellAddress.Row, out rowInfo);

                this.AddChange(rowId, rowInfo, new Change(changedCells, null, null, dimensionColumnId, null, Change.ChangeType.modeledCell));
            }
        }

        /// <summary>
        /// Chooses between reusing a validation list, building a filtered one from the server, or
        /// clearing the cell's list.
        /// </summary>
        private void UpdateValidationRange(CellAddress dimensionCellAddress, Dimension dimension, IEnumerable<int> linkedAttributeIds, IValidationListAssigner assigner)
        {
            int dimensionId = dimension.Id;
            // The key parts are the dimension id followed by the attribute ids, for example "12",
            // "40", "55". The assigner turns these parts into its own key.
            List<string> validationKeyIds = new List<string>() { dimensionId.ToString(CultureInfo.InvariantCulture) };
            validationKeyIds.AddRange(linkedAttributeIds.Select(a => a.ToString(CultureInfo.InvariantCulture)));
            string validationKey = assigner.GenerateValidationKey(validationKeyIds);

            // A list already built for the same key is reused, which avoids a server call for
            // repeated attribute combinations.
            if (assigner.AssignExistingValidation(dimensionCellAddress, validationKey, allowPreviousValidationUse: true))
            {
                return;
            }

            // With attribute values present, the server narrows the list and the flat result is
            // rebuilt as a tree before it is assigned.
            if (linkedAttributeIds.Any())
            {
                var values = GetFilteredDimensionsFromApi(dimension, linkedAttributeIds);
                assigner.SetRangeValidation(dimensionCellAddress, validationKey, BuildTrees(values));
                return;
            }

            // No attribute values means nothing to filter by, so the cell's list is reset.
            assigner.ResetRangeValidation(dimensionCellAddress);
        }

        /// <summary>
        /// Asks the adaptive client which value ids remain valid for the dimension given the
        /// attribute ids. It returns the matching values from the local dimension tree.
        /// </summary>
        IEnumerable<DimensionValue> GetFilteredDimensionsFromApi(Dimension dimension, IEnumerable<int> linkedAttributeIds)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException("dimension");
            }

            if (linkedAttributeIds == null)
            {
                throw new ArgumentNullException("linkedAttributeIds");
            }

            if (linkedAttributeIds.Any())
            {
                ICollection<ClientDimensionValue> filteredValues = null;

                // Without an active session no request is made, and the null result below returns
                // an empty list.
                if (IsSessionActive())
                {
                    // SheetId and VersionId are parsed to integers for the request.
                    filteredValues = SessionInformation.AdaptiveClient.ExportDimensions(InstanceCode,
                                                                                                SessionInformation,
                                                                                                Planning.Sheets.ParsingHelper.Parse<int>(SheetId),
                                                                                                Planning.Sheets.ParsingHelper.Parse<int>(VersionId),
                                                                                                dimension.Id,
                                                                                                linkedAttributeIds);
                }

                if (filteredValues == null)
                {
                    return Enumerable.Empty<DimensionValue>();
                }

                List<ClientDimensionValue> filteredDimensionValues = filteredValues.ToList();

                // Puts an entry with id "0" at the front of the allowed set. A local dimension
                // value with id 0 therefore always passes the filter below.
                if (filteredDimensionValues.FirstOrDefault()?.Id != "0")
                {
                    filteredDimensionValues.Insert(0, new ClientDimensionValue
                    {
                        Id = "0",
                        Name = Strings.BlankDimensionValue,
                        DisplayName = Strings.BlankDimensionValue,
                        Description = Strings.BlankDimensionValue
                    });
                }

                // Flattens the whole local value tree and keeps values whose id appears in the
                // server result. Order follows the local tree, and returned ids missing locally
                // are dropped.
                return dimension.Values.FlattenTree(dv => dv.Values)
                    .Where(ft => filteredDimensionValues.Select(fv => fv.Id.ParseAsInt()).Contains(ft.Id));
            }

            return Enumerable.Empty<DimensionValue>();
        }

        #region Grid Communication Helpers

        /// <summary>
        /// The grid helpers below convert Excel positions through the sheet model, passing
        /// FirstColumn or FirstDataColumn as the offset of the grid within the worksheet.
        /// </summary>
        public ColumnId GetColumnId(int xlColumn)
        {
            return this.SheetModel.GetColumnId(xlColumn, this.FirstColumn);
        }

        public ColumnId GetColumnIdForRelativeTimeslot(int relativeTimeslot)
        {
            return this.SheetModel.GetColumnIdForRelativeTimeslot(relativeTimeslot);
        }

        public int toAbsoluteGridColumnNumber(int xlColumn)
        {
            return this.SheetModel.GetAbsoluteGridColNumber(xlColumn, this.FirstColumn);
        }

        public int GetExcelColumnIndex(ColumnId columnId)
        {
            return this.SheetModel.GetExcelColumnIndex(columnId, this.FirstColumn);
        }

        public int GetExcelColumnIndex(string headerIds)
        {
            return this.SheetModel.GetExcelColumnIndex(headerIds, this.FirstColumn);
        }

        public virtual SheetBeans.GridCell GetGridCell(CellAddress cell, out AccountTreeNode row)
        {
            // The out row and the returned grid cell come from the same row lookup, so a missing
            // row gives null for both.
            row = xlRowToAcctRow(cell.Row);
            return this.GetGridCell(cell);
        }

        public virtual SheetBeans.GridCell GetGridCell(CellAddress cell)
        {
            AccountTreeNode row = this.xlRowToAcctRow(cell.Row);
            if (row == null)
            {
                return null;
            }

            // This index is relative to FirstDataColumn, which makes it an index into the row's
            // dataRow array.
            int index = this.SheetModel.GetHeaderIndexByExcelColumn(cell.Column, FirstDataColumn);
            return GetGridCell(row, index);
        }

        public SheetBeans.GridCell GetGridCell(string rowId, ColumnId columnId)
        {
            if (columnId == null)
            {
                throw new ArgumentNullException("columnId");
            }

            AccountTreeNode row = this.AccountTree.lookupNodeByAid(rowId);
            string columnNumber;
            // Translates the column id to its header name, then to an absolute header index.
            if (this.SheetModel.colIdToName.TryGetValue(columnId.Value, out columnNumber))
            {
                int index = this.SheetModel.GetHeaderIndex(columnNumber);
                if (index != InvalidColumnIndex)
                {
                    // Subtracting FirstDataColumn turns the absolute header index into a dataRow
                    // index. For example, header index 8 with FirstDataColumn 5 reads dataRow[3].
                    return GetGridCell(row, index - this.FirstDataColumn);
                }
            }
            return null;
        }

        private static SheetBeans.GridCell GetGridCell(AccountTreeNode row, int index)
        {
            // Group rows, rows without data and out-of-range indices give null rather than
            // throwing.
            if (row == null || row.stGroupRow || index < 0 || row.dataRow == null || index >= row.dataRow.Length)
            {
                return null;
            }

            return row.dataRow[index];
        }

        /// <summary>
        /// Given the zero based excel row number, returns the corresponding account tree row.
        /// </summary>
        /// <param name="xlRow"></param>
        /// <returns></returns>
        public AccountTreeNode xlRowToAcctRow(int xlRow)
        {
            // Excel rows are counted from 1 here, so rows below 1 are rejected.
            if (xlRow < 1)
            {
                throw new ArgumentOutOfRangeException("xlRow", "Value must be greater than or equal to 1.");
            }

            // With HeaderRow 3, worksheet row 5 maps to tree node index 2. A null tree gives null.
            int index = xlRow - this.HeaderRow; // this cancels the (y = x + 1) and turns it into (y = x)
            return this.AccountTree?.lookupNode(index);
        }

        public string xlRowToAcctId(int xlRow, out string parentAccountId, out string accountName, out bool isSplit)
        {
            // For a row with no node, every out value is reset, and the null return signals that
            // no account exists.
            AccountTreeNode row = this.xlRowToAcctRow(xlRow);
            if (row != null)
            {
                return this.GetRowIds(row, out parentAccountId, out accountName, out isSplit);
            }

            isSplit = false;
            parentAccountId = null;
            accountName = null;
            return null;
        }

        public string GetRowIds(AccountTreeNode row, out string parentAccountId, out string accountName, out bool isSplit)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // Split rows take their parent account id by the rules below; other rows use their
            // direct parent.
            isSplit = row.IsSplit;

            if (isSplit)
            {
                // This branch covers split rows on a modeled sheet whose id starts with "S-"
                // (case-insensitive) and that have ChildSplit set, and every split row on other
                // sheet types.
                if ((this.PlanningSheetType == APSheetType.Modeled && row.acctId.StartsWith("S-", StringComparison.OrdinalIgnoreCase) && row.ChildSplit)
                    || this.PlanningSheetType != APSheetType.Modeled)
                {
                    // If the row is an "inserted split" row on a modeled sheet:
                    // For identifying the direct parent account for driver change API:
                    // 1. For splits inserted via "AddRow" (i.e., has a prefix of "AS-"), drivers should be for id's A<instance.inputaccountid>
                    // 2. For splits "inserted via indenting an account on the sheet, we need to get the direct parent account id
                    // For getting this parentid, we need to go up the tree till the first node that is a plan (start with 'A')
                    // In some cases the tree structure is such that even the root node is not an account so we pick up the row's own account id as parentAccountId
                    // 3. For splits inserted via cube sheet we need to follow steps 2 to get the parent account id passed over.
                    if (row.parent != null)
                    {
                        AccountTreeNode parentAccNode = row.parent;
                        // Walks up to the first ancestor whose account id starts with "A"
                        // (ordinal). An ancestor with a null id also stops the walk, because the
                        // null-conditional comparison is then not false.
                        while (parentAccNode != null && parentAccNode.acctId?.StartsWith("A", StringComparison.Ordinal) == false)
                        {
                            parentAccNode = parentAccNode.parent;
                        }

                        // When no ancestor qualifies, the direct parent's id is used.
                        parentAccountId = parentAccNode?.acctId ?? row.parent.acctId;
                    }
                    else
                    {
                        // A split without a parent is logged and gets a null parent id.
                        Logger.WriteInformation("Split " + row.acctId + " does not have a parent row.");
                        parentAccountId = null;
                    }
                }
                else
                {
                    // For other splits on a modeled sheet
                    parentAccountId = "A" + SheetModel.InputAccountId;
                }
            }
            else
            {
                // Non-split rows use the direct parent's id, which is null at the root.
                parentAccountId = row.parent?.acctId;
            }

            // skip hidden inputs
            if (row.name.Contains("_HiddenInput"))
            {
                // Hidden input rows report an empty name instead of their tree name.
                accountName = "";
            }
            else
            {
                accountName = row.name;
            }

            return row.acctId;
        }

        public PlanningSheetCoordinate GetPlanningSheetCoordinate(ISessionInformation sessionInformation, CellAddress cellAddress)
        {
            RowInfo rowInfo;
            // Resolves the row id and row info for the worksheet row; only the row id is used
            // here.
            string rowId = GetRowInfo(sessionInformation, cellAddress.Row, out rowInfo);
            if (string.IsNullOrEmpty(rowId))
            {
                return null;
            }

            // A column outside the grid gives a null column id, and then no coordinate is
            // returned.
            var columnId = GetColumnId(cellAddress.Column);
            if (columnId == null)
            {
                return null;
            }

            return new PlanningSheetCoordinate(rowId, columnId);
        }

        /// <summary>
        /// Builds the RowInfo the server expects for a worksheet row, covering level id, account
        /// id, split suffixes and assignable name. It returns the tree row id, or null when the row
        /// has no account.
        /// </summary>
        public string GetRowInfo(ISessionInformation environment, int xlRow, out RowInfo rowInfo)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // In view by plan, an account can have a plan. Our current selected
            // account will be our scenario plan account. The row id returned for
            // the tree will be the plan we're considering. We'll need to overwrite
            // the actual acct id with our selected account and use the original
            // acct id as the planRowId.
            bool viewByPlanMode = this.ViewByMode == ViewMode.ViewByPlan;

            string parentAccountId = null,
                   levelId = null,
                   rowAssignableId = null;

            bool isSplit = false;

            // The account name lands in rowAssignableId, and it is kept only for split rows.
            string rowId = this.xlRowToAcctId(xlRow, out parentAccountId, out rowAssignableId, out isSplit);

            // Row info is retrieved from the tree and this only works when the sheet is loaded
            // (ie we get data).
            // Sometimes there are no accounts, hence no rows. We still need the acctId though, and we can grab it from 
            // the new SheetModel.
            if (rowId == null && this.SheetModel != null && this.AccountTree != null && this.AccountTree.count == 0 && this.PlanningSheetType == APSheetType.Modeled)
            {
                rowId = "A" + this.SheetModel.InputAccountId;
            }


            // There was no account node for the particular xl row.
            if (rowId == null)
            {
                rowInfo = null;
                return null;
            }

            string acctId = string.Empty;
            string rowAssignableIdWithSplitSuffix = null;
            string rowPlanIdWithSplitSuffix = null;
            // On a modeled sheet, a split is charged to the input account and its parent becomes
            // the plan id. On other sheets the split uses its parent account id.
            if (isSplit)
            {
                if (this.PlanningSheetType == APSheetType.Modeled)
                {
                    acctId = "A" + this.SheetModel.InputAccountId;
                    rowPlanIdWithSplitSuffix = parentAccountId;
                }
                else
                {
                    acctId = parentAccountId;
                }

                // For splits, the row's own id is passed as the assignable id that carries the
                // split suffix.
                rowAssignableIdWithSplitSuffix = rowId;
            }
            else
            {
                acctId = rowId;
                // Non-split rows carry no assignable name.
                rowAssignableId = null;
            }

            if (viewByPlanMode)
            {
                // In view-by-plan mode the row's account yields the level id through
                // RemoveNonNumerics, and the account becomes the selected account prefixed with
                // "A".
                levelId = Utilities.RemoveNonNumerics(acctId);
                acctId = "A" + this.theSelectedAccount;
            }
            else
            {
                // Offline mode reads the level id from the sheet model, otherwise from the sheet's
                // LevelId.
                levelId = environment.OfflineMode ? this.SheetModel?.LevelId : this.LevelId;
            }

            rowInfo = new RowInfo(levelId, acctId, rowAssignableIdWithSplitSuffix, rowPlanIdWithSplitSuffix, rowAssignableId, isSplit);

            return rowId;
        }

        /// <summary>
        /// Builds a cube tuple only on cube sheets. The row's dimension values must number exactly
        /// as many as the vertical axis dimensions, and the column must have a header id. Any other
        /// cell gives null.
        /// </summary>
        public CubeSheetBeans.Tuple CellToTuple(CellAddress cell)
        {
            if (cell == CellAddress.Empty)
            {
                throw new ArgumentException("Value can't be empty.", "cell");
            }

            CubeSheetBeans.Tuple tuple = null;

            if (this.PlanningSheetType == APSheetType.Cube)
            {
                AccountTreeNode row = this.xlRowToAcctRow(cell.Row);
                if (row != null)
                {
                    string[] rowDimValues = row.getRowDimValues();
                    // With a null view state the count is null, the comparison is false and no
                    // tuple is built.
                    if (rowDimValues != null && rowDimValues.Length == this.CubeViewState?.VerticalAxisDimensions?.Count())
                    {
                        string gridColumnId = this.GetGridCellHeader(cell.Column)?.id;
                        if (gridColumnId != null)
                        {
                            tuple = this.cubeMetaDataModel?.CreateTuple(rowDimValues, gridColumnId, this.CubeViewState);
                        }
                    }
                }
            }

            return tuple;
        }

        public CubeSheetBeans.Tuple CellToTuple(int xlRow, int xlCol)
        {
            CubeSheetBeans.Tuple tuple = null;

            // Coordinates below 1 give null instead of reaching the address overload, which throws
            // on an empty address.
            if (xlRow >= 1 && xlCol >= 1)
            {
                tuple = CellToTuple(new CellAddress(xlRow, xlCol));
            }
            return tuple;
        }

        /// <summary>
        /// Collects the timeslot values of one split row from the changed cells, keeping only
        /// initial balance and grid cell columns. Cells that are not on the worksheet are kept by
        /// column metadata instead.
        /// </summary>
        public IEnumerable<Slot> GetTimeslots(AccountTreeNode splitRow, IEnumerable<Cell> cells, bool includeShadowColumns)
        {
            if (splitRow == null)
            {
                throw new ArgumentNullException("splitRow");
            }

            if (cells == null)
            {
                throw new ArgumentNullException("cells");
            }

            // Plan-by-delta is decided by the split row's parent account.
            bool isPBD = this.SheetModel.IsPlanByDelta(splitRow.parent.acctId);
            double? previousValue = null;

            var slots = new List<Slot>();

            foreach (var cell in cells)
            {
                // Cells from other rows are ignored.
                if (!string.Equals(splitRow.acctId, cell.Coordinate.Row, StringComparison.Ordinal))
                {
                    continue;
                }

                CellAddress cellAddress = this.GetCellAddress(cell);
                // A cell with no worksheet position is kept only if its column metadata has
                // stratum level 0.
                if(cellAddress == CellAddress.Empty)
                {
                    AddSlotIfRequired(slots, cell);
                    continue;
                }

                SheetBeans.GridCell gridCell = GetGridCell(splitRow, this.SheetModel.GetHeaderIndexByExcelColumn(cellAddress.Column, this.FirstDataColumn));
                // Shadow columns are skipped unless the caller asks for them.
                if (gridCell.IsShadow && !includeShadowColumns)
                {
                    continue;
                }

                string value = cell.Value.Value.ToString();

                // In plan-by-delta mode the first kept cell sends its full value and later cells
                // send the difference from the previous value. Equal values are dropped. For
                // example, 100, 100, 130 sends "100", nothing, then "30".
                if (isPBD)
                {
                    double currentValue = Planning.Sheets.ParsingHelper.Parse<double>(value, 0d);
                    if (previousValue != null)
                    {
                        var delta = currentValue - previousValue.Value;
                        if (delta == 0)
                        {
                            continue;
                        }

                        value = delta.ToString(CultureInfo.InvariantCulture);
                    }

                    previousValue = currentValue;
                }

                // The column type is checked after delta tracking, so other column types still
                // update the previous value used for the next delta.
                var columnType = this.GetGridColType(cellAddress);
                if (columnType == ColType.initialBalance || columnType == ColType.gridCell)
                {
                    // Passes false so the formula text comes from the sheet model without a server
                    // call.
                    slots.Add(new Slot(value, this.SheetModel.GetColumnId(cell), this.GetFormulaValue(gridCell, this.GetCellAddress(cell), false)));
                }
            }

            return slots;
        }

        /// <summary>
        /// Adds a slot for an off-worksheet cell only when its column exists in the absolute index
        /// metadata at stratum level 0. It uses the cell's own string and formula values.
        /// </summary>
        void AddSlotIfRequired(List<Slot> slots, Cell cell)
        {
            ColumnId columnId = new ColumnId(cell.Coordinate.Column);
            var columnMetaData = this.SheetModel.AbsoluteIndexToMetadata;
            SheetBeans.ColMeta colMeta = null;

            if ((columnMetaData != null && columnMetaData.TryGetValue(columnId.Number, out colMeta) && colMeta.StratumLevel == 0))
            {
                slots.Add(new Slot(cell.Value.StringValue, columnId, cell.Value.FormulaValue));
            }
        }

        /// <summary>
        /// Returns the formula text stored under the grid cell's formula index. When getFromClient
        /// is true and the text is not blank, the result is replaced by what the adaptive client
        /// returns for that formula at this cell's row and column.
        /// </summary>
        string GetFormulaValue(SheetBeans.GridCell gridCell, CellAddress cellAddress, bool getFromClient = true)
        {
            if (gridCell == null || cellAddress == CellAddress.Empty)
            {
                return null;
            }

            string gridCellFormulaValue = null;
            if (gridCell.hasFormula && !string.IsNullOrWhiteSpace(gridCell.fmlaNdx))
            {
                // If the grid cell has a valid formula index, then get the formula
                if (this.SheetModel.formulas.TryGetValue(gridCell.fmlaNdx, out gridCellFormulaValue) && !string.IsNullOrWhiteSpace(gridCellFormulaValue) && getFromClient)
                {
                    RowInfo rowInfo;
                    // The request cell uses the row id from GetRowInfo and the column id from the
                    // grid cell's column with offset 1.
                    gridCellFormulaValue = this.SessionInformation.AdaptiveClient.GetFormulaValue(this.VersionId,
                        this.SessionInformation,
                        this.SerialId,
                        this.InstanceCode,
                        this.SheetId,
                        this.LevelId,
                        this.theSelectedAccount,
                        this.ViewByMode,
                        new[]
                        {
                            new Cell(this.GetRowInfo(this.SessionInformation, cellAddress.Row, out rowInfo), this.SheetModel.GetColumnId(gridCell.Column, 1).Value, gridCellFormulaValue, true)
                        });
                }
            }

            return gridCellFormulaValue;
        }

        public ColType GetGridColType(CellAddress cellAddress)
        {
            if (cellAddress == CellAddress.Empty)
            {
                throw new ArgumentException("Value can't be empty.", "cellAddress");
            }

            // The column is 1-based; after conversion, columns at or beyond the visible header
            // count are rejected.
            int index = cellAddress.Column - 1;
            if (index >= this.SheetModel.VisibleHeaderCount)
            {
                throw new ArgumentOutOfRangeException("cellAddress");
            }

            return this.GetGridCellHeader(cellAddress.Column).type;
        }

        /// <summary>
        /// Maps a change cell's row and column ids back to a worksheet address, redirecting parent
        /// accounts and group rows to the rows that show them. Returns Empty when no row or column
        /// is found.
        /// </summary>
        public CellAddress GetCellAddress(Cell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            AccountTreeNode row = this.AccountTree.lookupNodeByAid(cell.Coordinate.Row);
            if (row == null)
            {
                return CellAddress.Empty;
            }

            // A plain parent account with children is shown through its total row. Cube sheets use
            // their own total row search.
            if (!row.stGroupRow && !row.IsTotal && row.FirstChild != null && !row.IsSplit)
            {
                row = this.PlanningSheetType == APSheetType.Cube ?  this.AccountTree.findTotalRowCubeSheet(row) : AccountTree.findTotalRow(row);
                if (row == null)
                {
                    return CellAddress.Empty;
                }
            }
            if (row.groupRow)
            {
                // Group rows are shown by a row with the "T_" prefix, so "A7" resolves to "T_A7".
                row = this.AccountTree.lookupNodeByAid("T_" + row.acctId);
                if (row == null)
                {
                    return CellAddress.Empty;
                }
            }

            // This inverts xlRowToAcctRow: node index 2 with HeaderRow 3 gives worksheet row 5.
            int xlRow = row.index + this.HeaderRow;

            int xlColumn = this.GetExcelColumnIndex(new ColumnId(cell.Coordinate.Column));

            return xlColumn != InvalidColumnIndex ? new CellAddress(xlRow, xlColumn) : CellAddress.Empty;
        }

        public SheetBeans.Header GetGridCellHeader(int xlColumn)
        {
            return this.SheetModel.GetGridCellHeader(xlColumn, this.FirstColumn);
        }

        /// <summary>
        /// Unknown column ids or header names give null rather than throwing.
        /// </summary>
        public SheetBeans.Header GetGridCellHeader(ColumnId columnId)
        {
            if (columnId == null)
            {
                throw new ArgumentNullException("columnId");
            }

            string columnNumber;

            if (this.SheetModel.colIdToName.TryGetValue(columnId.Value, out columnNumber))
            {
                int index = this.SheetModel.GetHeaderIndex(columnNumber);
                if (index != InvalidColumnIndex)
                {
                    // The header array is indexed from FirstColumn, while GetHeaderIndex gives an
                    // absolute index.
                    return this.SheetModel.header[index - FirstColumn];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets column item for the specified column.
        /// </summary>
        /// <param name="excelColumn">Excel column.</param>
        /// <returns>
        /// Returns column item or null for grid cell.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">The column number must be greater than zero.</exception>
        public ColumnItem GetColumnItemByExcelColumn(int excelColumn)
        {
            if (excelColumn <= 0)
            {
                throw new ArgumentOutOfRangeException("excelColumn", "The column number must be greater than zero");
            }

            // A sheet model without dimension or driver columns has no column items to return.
            if (SheetModel.dimsAndDrivers == null)
            {
                return null;
            }

            var gridCellHeader = GetGridCellHeader(excelColumn);

            if (gridCellHeader == null)
            {
                return null;
            }

            ColumnItem columnItem;

            if (!SheetModel.dimsAndDrivers.TryGetValue(gridCellHeader.id, out columnItem))
            {
                return null;
            }

            return columnItem;
        }

        /// <summary>
        /// Returns the values a dimension cell may take. Non-dimension and read-only columns give
        /// an empty list. Cells with pending changes and linked attribute values get a filtered
        /// list, and all other cells get the full list.
        /// </summary>
        public IEnumerable<DimensionValue> GetDimensionValueListIfWritable(PlanningCell planningCell)
        {
            if (planningCell == null)
            {
                throw new ArgumentNullException("planningCell");
            }

            Dimension dim = GetColumnItemByExcelColumn(planningCell.CellAddress.Column) as Dimension;

            if (dim == null || dim.IsReadOnly)
            {
                return Enumerable.Empty<DimensionValue>();
            }

            // GetPlanningSheetCoordinate returns null for rows without an account; such a cell
            // counts as having no changes.
            PlanningSheetCoordinate planningSheetCoordinate = GetPlanningSheetCoordinate(SessionInformation, planningCell.CellAddress);
            // GetPlanningSheetCoordinate returns null for rows without an account; such a cell
            // counts as having no changes.
            bool cellHasChanges = planningSheetCoordinate != null && ChangeList.HasChangeNotCellNote(planningSheetCoordinate.RowId, planningSheetCoordinate.ColumnId);

            IEnumerable<int> linkedAttributeIds = GetLinkedAttributeIds(planningCell.CellAddress.Row, SheetModel.dimensions.Values.Where(d => d.LinkedDimensionId == dim.Id));

            // The filtered list is used only when attributes give ids and the cell has a pending
            // change that is not a note. Otherwise the full value tree is offered.
            if (linkedAttributeIds.Any() && cellHasChanges)
            {
                string filteredDimensionKey = GenerateFilteredDimensionKey(dim.Id, linkedAttributeIds);

                IEnumerable<DimensionValue> filteredDimensionValues;

                // A list cached in the sheet model for the same key avoids another server call.
                if (SheetModel.TryGetFilteredDimension(filteredDimensionKey, out filteredDimensionValues))
                {
                    return filteredDimensionValues;
                }

                filteredDimensionValues = GetFilteredDimensionsFromApi(dim, linkedAttributeIds);
                SheetModel.AddFilteredDimension(filteredDimensionKey, filteredDimensionValues);
                return filteredDimensionValues;
            }

            return dim.Values;
        }

        public Driver GetAPDriver(int xlColumn)
        {
            ColumnItem columnItem;
            var gridCellHeader = GetGridCellHeader(xlColumn);

            // A column item that is not found, or is not a driver, gives null.
            SheetModel.dimsAndDrivers.TryGetValue(gridCellHeader.id, out columnItem);

            return columnItem as Driver;
        }

        protected ColumnItem GetAPSheetColumnByColumnId(string columnId)
        {
            if (string.IsNullOrEmpty(columnId))
            {
                return null;
            }

            ColumnItem columnItem;

            if(!SheetModel.sheetColumns.TryGetValue(columnId, out columnItem))
            {
                return null;
            }

            return columnItem;
        }

        public bool GetCanSplitByColumnId(string columnId)
        {
            // Unknown or empty column ids count as not splittable.
            return GetAPSheetColumnByColumnId(columnId)?.CanSplit ?? false;
        }
        
        public Dimension getAPDimensionFromColIdString(string colId)
        {
            if (colId == null)
            {
                throw new ArgumentNullException("colId");
            }

            // Strips "dim" from the id, so "dim12" looks up dimension 12. Unknown ids give null.
            string idStr = colId.Replace("dim", "");
            var id = Planning.Sheets.ParsingHelper.Parse<int>(idStr);
            Dimension dimension;
            SheetModel.dimensions.TryGetValue(id, out dimension);

            return dimension;
        }

        /// <summary>
        /// Formula text keyed by formula index and shared by concurrent retrieval tasks. Entries
        /// stay until ClearFormulasCache runs.
        /// </summary>
        readonly ConcurrentDictionary<string, string> formulaCache = new ConcurrentDictionary<string, string>();

        public void ClearFormulasCache()
        {
            this.formulaCache.Clear();
        }

        /// <summary>
        /// Method to get formula value based on the cell address
        /// </summary>
        /// <param name="cellAddress"></param>
        /// <returns></returns>
        public async Task<FormulaAccessTaskResponse> RetrieveFormulaForCell(CellAddress cellAddress, bool delayExecution)
        {
            if (cellAddress.IsEmpty)
            {
                return new FormulaAccessTaskResponse(null, false);
            }

            bool isCanceled = false;
            // GetGridCell returns null for rows outside the tree or columns outside the data row.
            // Such a cell has no formula to retrieve.
            SheetBeans.GridCell gridCell = this.GetGridCell(cellAddress);
            // GetGridCell returns null for rows outside the tree or columns outside the data row.
            // Such a cell has no formula to retrieve.
            if (gridCell == null || !gridCell.hasFormula || string.IsNullOrEmpty(gridCell.fmlaNdx))
            {
                return new FormulaAccessTaskResponse(null, false);
            }

            string cachedFormula;
            // Cached text returns at once, without a delay or a lock.
            if (formulaCache.TryGetValue(gridCell.fmlaNdx, out cachedFormula))
            {
                return new FormulaAccessTaskResponse(cachedFormula, false);
            }

            try
            {
                Task delayTask;

                // Don't change the below lock with a ConcurrentReferenceManager since we always need a single exclusive lock.
                lock (getFormulaLock)
                {
                    // Cancelling the previous token ends that request's delay. Recording this cell
                    // makes older requests that already passed their delay see that they are
                    // stale.
                    this.getFormulaCancellationTokenSource?.Cancel();
                    this.cellAddressWithPendingFormulaRetrieval = cellAddress;
                    this.getFormulaCancellationTokenSource = new CancellationTokenSource();
                    // Without delayExecution the continuation runs at once, but the request still
                    // replaces and cancels any earlier one.
                    delayTask = delayExecution ? Task.Delay(DelayForFormulaRetrieval, this.getFormulaCancellationTokenSource.Token) : Task.CompletedTask;
                }

                var formulaValue = await delayTask
                                      .ContinueWith(task =>
                                      {
                                          if (!task.IsCanceled)
                                          {
                                              string retreivedFormula = null;
                                              // Selecting A and then B within the delay leaves B
                                              // as the pending cell. A then reports canceled and
                                              // does not fetch.
                                              bool isCellForRetrievedFormulaStillCurrent = cellAddress == this.cellAddressWithPendingFormulaRetrieval;
                                              if (isCellForRetrievedFormulaStillCurrent)
                                              {
                                                  // Fetches through the adaptive client, since
                                                  // GetFormulaValue defaults to getFromClient true.
                                                  retreivedFormula = this.GetFormulaValue(gridCell, cellAddress);
                                                  if (task.IsCanceled)
                                                  {
                                                      // We don't want to cache or use formulas from cancelled tasks
                                                      isCanceled = true;
                                                  }
                                                  else
                                                  {
                                                      lock (getFormulaLock)
                                                      {
                                                          // Clearing the pending cell under the lock marks the
                                                          // fetch as done; caching happens in the same locked
                                                          // step.
                                                          this.cellAddressWithPendingFormulaRetrieval = CellAddress.Empty;
                                                          // We don't want to have multiple tasks fetching the same formula, first
                                                          // one wins - so this doesn't overwrite.
                                                          this.formulaCache.TryAdd(gridCell.fmlaNdx, retreivedFormula);
                                                      }
                                                      isCanceled = false;
                                                  }
                                              }
                                              else
                                              {
                                                  // Another request was triggered to get a formula for a different cell, so we can cancel resolution of this request.
                                                  isCanceled = true;
                                              }

                                              return new FormulaAccessTaskResponse(retreivedFormula, isCanceled);
                                          }

                                          return new FormulaAccessTaskResponse(null, true);
                                      }, this.getFormulaCancellationTokenSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
                return formulaValue;
            }
            catch (OperationCanceledException)
            { }

            return new FormulaAccessTaskResponse(null, true);
        }

        /// <summary>
        /// A static lock shared by every sheet instance, while the pending cell and token source it
        /// guards are per instance.
        /// </summary>
        static readonly object getFormulaLock = new object();

        #endregion

        public string GetAssignablePlanName(string id)
        {
            // Because the id is a number there is a chance for a conversion error on an object that contains a name. 
            int intId;
            // A non-integer id cannot match a plan id, so it returns an empty string.
            if (!int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out intId))
            {
                return string.Empty;
            }

            // Only the first assignable plan column is searched, recursively through nested plans.
            AssignablePlan assignablePlan = SheetModel.dimsAndDrivers.Values.OfType<AssignablePlan>().FirstOrDefault();
            if (assignablePlan == null)
            {
                return string.Empty;
            }

            var plan = assignablePlan.Plans?.FirstOrDefaultRecursive(p => p.Id == intId, p => p.Plans);
            return plan?.Name;
        }

        public string GetAssignablePlanId(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            // Matches the plan name exactly (ordinal) anywhere in the nested plan tree and returns
            // its id as an invariant string, or null when none matches.
            PlanValue plan = SheetModel.dimsAndDrivers.Values.OfType<AssignablePlan>().FirstOrDefault()?.Plans?
                .FirstOrDefaultRecursive(p => p.Name.Equals(name, StringComparison.Ordinal), p => p.Plans);

            return plan?.Id.ToString(CultureInfo.InvariantCulture);
        }

        #region Read-only helpers

        public virtual bool IsCellReadOnly(CellAddress cellAddress)
        {
            // A worksheet row with no tree node passes a null row id.
            return this.IsCellReadOnly(this.xlRowToAcctRow(cellAddress.Row)?.acctId, this.GetColumnId(cellAddress.Column));
        }

        public virtual bool IsCellReadOnly(string rowId, ColumnId columnId)
        {
            // A sheet that is not editable makes every cell read-only.
            if (!this.SheetModel.isEditable)
            {
                return true;
            }

            AccountTreeNode accountTreeNode = this.AccountTree.lookupNodeByAid(rowId);

            SheetBeans.GridCell gridCell = GetGridCell(rowId, columnId);
            SheetBeans.Header header = GetGridCellHeader(columnId);
            bool isHeaderEditable = header.isEditable;
            string sheetColumnNumber = header.id;
            bool canSplitByColumnId = GetCanSplitByColumnId(sheetColumnNumber);

            // A cell is read-only when any of these holds: its grid cell is locked on a known row;
            // the row disallows edits; the header is not editable; or dimensions have changed.
            // Split rules also apply: a non-splittable cell on a row with child splits, a
            // splittable cell whose first child has child splits, or a missing grid cell in a
            // non-splittable column on a row with child splits.
            return (gridCell != null && gridCell.locked() && accountTreeNode != null)
                   || (accountTreeNode != null && !accountTreeNode.CanEdit)
                   || !isHeaderEditable
                   || DimensionsChanged
                   || (gridCell != null && !gridCell.splitable && accountTreeNode != null && accountTreeNode.ChildSplit)
                   || (gridCell != null && gridCell.splitable && accountTreeNode != null && accountTreeNode.FirstChild != null && accountTreeNode.FirstChild.ChildSplit)
                   || (gridCell == null && !canSplitByColumnId && accountTreeNode != null && accountTreeNode.ChildSplit);
        }

        #endregion

        #region Data Validation

        /// <summary>
        /// Determines whether the string content of the cell is valid for the underlying grid cell type.
        /// </summary>
        /// <param name="planningCell">The planning cell.</param>
        /// <param name="validDimensionValues">The collection of valid possible values for a dimension.</param>
        /// <param name="displayWarning">if set to <c>true</c> a warning is displayed if the content is invalid.</param>
        /// <returns>A value indicating whether the cell contains a valid value for the underlying type.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="planningCell"/> is null.</exception>
        public bool ContainsValidPlanningData(PlanningCell planningCell, IEnumerable<DimensionValue> validDimensionValues, bool displayWarning)
        {
            if (planningCell == null)
            {
                throw new ArgumentNullException("planningCell");
            }

            // The header type drives every check below.
            var gridCellHeader = GetGridCellHeader(planningCell.CellAddress.Column);
            ColType gridColumnType = gridCellHeader.type;

            // Checks run in order and the first failure message wins: driver rules, then grid cell
            // rules, then dimension and plan rules.
            string validationFailedMessage = this.CheckDriverCompatibility(planningCell, gridCellHeader);

            if (string.IsNullOrEmpty(validationFailedMessage))
            {
                validationFailedMessage = this.CheckGridCellCompatibility(planningCell, gridColumnType);
            }

            // The dimension check can rewrite the cell's Value2 to the matched code even when it
            // passes.
            if (string.IsNullOrEmpty(validationFailedMessage)
                && !CheckDimensionCellCompatibility(planningCell,
                    gridColumnType,
                    GetColumnItemByExcelColumn(planningCell.CellAddress.Column),
                    validDimensionValues))
            {
                validationFailedMessage = Strings.SelectValidValue;
            }
            if (string.IsNullOrEmpty(validationFailedMessage))
            {
                return true;
            }

            // Without displayWarning the failure is only reported through the return value.
            if (displayWarning)
            {
                ApplicationMessageBox.Show(
                    validationFailedMessage,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            }

            return false;
        }

        private string CheckDriverCompatibility(PlanningCell planningCell, SheetBeans.Header header)
        {
            var validationFailedMessage = string.Empty;

            // Without sheet columns no driver or initial value checks run, and the grid and
            // dimension checks still follow.
            if (SheetModel.sheetColumns == null)
            {
                return validationFailedMessage;
            }

            if (ColType.driver == header.type)
            {
                Driver driver = GetAPDriver(planningCell.CellAddress.Column);

                if (driver != null)
                {
                    switch (driver.DriverType)
                    {
                        case DriverType.number:

                            // Number drivers take numeric or blank text within the digit limit.
                            // Boolean headers also require exactly 0 or 1.
                            if (!planningCell.doubleVal && !planningCell.blankVal)
                            {
                                validationFailedMessage = Strings.EnterNumericValueMessage;
                            }
                            else if (planningCell.isOverflow)
                            {
                                validationFailedMessage = Strings.MaxNumericValueDigits;
                            }
                            else if (header.IsBoolean)
                            {
                                if (planningCell.DoubleValue != 0.0 && planningCell.DoubleValue != 1.0)
                                {
                                    validationFailedMessage = Strings.CheckBoxInvalidCellChangeMessage;
                                }
                            }

                            break;
                        case DriverType.date:
                            // Date drivers take dates or blanks.
                            if (!planningCell.dateVal && !planningCell.blankVal)
                            {
                                validationFailedMessage = Strings.InvalidDateMessage;
                            }
                            break;
                    }
                }
            }
            else if (ColType.initialValue == header.type)
            {
                // Initial value columns take numeric or blank text within the digit limit.
                if (!planningCell.blankVal &&
                    !planningCell.doubleVal)
                {
                    validationFailedMessage = Strings.EnterNumericValueMessage;
                }
                else
                {
                    if (planningCell.isOverflow)
                    {
                        validationFailedMessage = Strings.MaxNumericValueDigits;
                    }
                }
            }

            return validationFailedMessage;
        }

        private string CheckGridCellCompatibility(PlanningCell planningCell, ColType gridColumnType)
        {
            var validationFailedMessage = string.Empty;

            // Grid cell columns and number drivers take numeric or blank text within the digit
            // limit. A number driver is therefore checked here again with the same rules.
            if (gridColumnType == ColType.gridCell || (gridColumnType == ColType.driver && this.GetAPDriver(planningCell.CellAddress.Column)?.DriverType == DriverType.number))
            {
                if (!planningCell.doubleVal && !planningCell.blankVal)
                {
                    validationFailedMessage = Strings.EnterNumericValueMessage;
                }
                else
                {
                    if (planningCell.isOverflow)
                    {
                        validationFailedMessage = Strings.MaxNumericValueDigits;
                    }
                }
            }

            return validationFailedMessage;
        }

        private static bool CheckDimensionCellCompatibility(PlanningCell planningCell, ColType gridColumnType, ColumnItem columnItem, IEnumerable<DimensionValue> validDimensionValues)
        {
            if (gridColumnType == ColType.dimension)
            {
                // A blank cell is compared as the blank dimension code.
                string cellValue = planningCell.blankVal ? Strings.BlankDimensionValue : planningCell.StringValue;

                if (cellValue == Strings.BlankDimensionValue && validDimensionValues != null)
                {
                    /* It is possible for a dimension to not have values (and it is also possible to
                     * have other values besides the below if a value is changed in planner and then
                     * the account is re-grouped by its attribute.
                     * Here we have another attempt to set the dimension to blank. */
                    if (validDimensionValues.Any(dim => dim.Code == null))
                    {
                        return true;
                    }
                }

                // With no valid values (null or empty), any other text is rejected.
                if (validDimensionValues.IsNullOrEmpty())
                {
                    return false;
                }
                
                // The code match ignores case. For example, "east" matches code "East", and the
                // cell is then rewritten to "East" below.
                var validDimensionValue = validDimensionValues.GetDimensionValuesByCode(cellValue, StringComparison.OrdinalIgnoreCase).FirstOrDefault();

                if (validDimensionValue == null)
                {
                    return false;
                }
                
                // In the dimension.Values there is a possibility of dimension value with
                // blank code and blank name. So to ensure correct compatibility requiring updating the 
                // value to actual blank instead of "-EMPTY-" value which will be sent as valid value.
                if (validDimensionValue.Code?.Equals(Strings.BlankDimensionValue, StringComparison.Ordinal) == true)
                {
                    planningCell.Value2 = Strings.BlankDimensionValue;
                }
                else if (!validDimensionValue.Code.Equals(cellValue, StringComparison.Ordinal))
                {
                    planningCell.Value2 = validDimensionValue.Code;
                }
            }
            else if (ColType.accountorplan == gridColumnType)
            {
                AssignablePlan plan = columnItem as AssignablePlan;
                // Plan columns reject names that resolve to no level ids. Columns whose item is
                // not an assignable plan pass.
                if (plan != null && plan.GetLevelIdsByName(planningCell.StringValue).IsNullOrEmpty())
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Each call creates a new helper for the given row.
        /// </summary>
        public virtual AccountSplit.RowSplitHelper GetRowSplitHelper(int row, bool handleFormulas)
        {
            return new AccountSplit.RowSplitHelper(this, row, handleFormulas);
        }

        /// <summary>
        /// Copies the structure sheet's view state, serial, stratum range, truncation counts and
        /// add-row flag onto this sheet. The grid serial is stored as an invariant string.
        /// </summary>
        public void LoadSheetStructureInfo(PlanningSheet structureSheet)
        {
            if (structureSheet == null)
            {
                throw new ArgumentNullException("structureSheet");
            }
            this.ViewState = structureSheet.ViewState;
            SerialId = structureSheet.GridSerial.ToString(CultureInfo.InvariantCulture);
            CoarsestStratumId = structureSheet.CoarsestStratumId;
            FinestStratumId = structureSheet.FinestStratumId;
            TruncationEnabled = structureSheet.TruncationEnabled;
            TruncatedSplitsCount = structureSheet.TruncatedSplitsCount;
            FilteredSplitsCount = structureSheet.FilteredSplitsCount;
            IsDisableAddRowPerDac = structureSheet.IsDisableAddRowPerDac;
        }

        /// <summary>
        /// Links a flat list into trees in one pass by appending each value to its parent's Values
        /// list. A child is linked only if its parent came earlier; otherwise, or when ParentId is
        /// 0, it becomes a root. Duplicate ids make Dictionary.Add throw.
        /// </summary>
        private static List<DimensionValue> BuildTrees(IEnumerable<DimensionValue> values)
        {
            Dictionary<int, DimensionValue> allValues = new Dictionary<int, DimensionValue>();
            List<DimensionValue> rootValues = new List<DimensionValue>();

            foreach (var value in values)
            {
                allValues.Add(value.Id, value);

                DimensionValue parent;
                if (value.ParentId != 0 && allValues.TryGetValue(value.ParentId, out parent))
                {
                    parent.Values.Add(value);
                }
                else
                {
                    rootValues.Add(value);
                }
            }

            return rootValues;
        }

        /// <summary>
        /// Reports whether a column holds numbers. Driver columns are numeric unless they are date
        /// or text drivers. Dimension columns and assignable plan columns are not numeric, and
        /// other known columns are. Unknown ids are not numeric.
        /// </summary>
        public bool IsColumnNumeric(string columnId)
        {
            if(string.IsNullOrEmpty(columnId))
            {
                return false;
            }

            // The header is found by its id, compared ordinally.
            var header = SheetModel.header.FirstOrDefault(h => h.id?.Equals(columnId, StringComparison.Ordinal) ?? false);
            if(header == null)
            {
                return false;
            }

            int excelColumn = SheetModel.GetExcelColumnIndex(new ColumnId(columnId), this.FirstColumn);
            if (excelColumn == InvalidColumnIndex)
            {
                return false;
            }

            switch (header.type)
            {
                case ColType.driver:
                {
                    // Without sheet columns, driver columns count as numeric.
                    if (SheetModel.sheetColumns != null)
                    {
                        Driver driver = GetAPDriver(excelColumn);
                        if (driver.DriverType == DriverType.date || driver.DriverType == DriverType.text)
                        {
                            return false;
                        }
                    }
                    break;
                }
                case ColType.dimension:
                {
                    // columnId is already known to be non-empty here, so dimension columns return
                    // false.
                    if (columnId != null)
                    {
                        return false;
                    }
                    break;
                }
                case ColType.accountorplan:
                {
                    if (this.GetColumnItemByExcelColumn(excelColumn) is AssignablePlan)
                    {
                        return false;
                    }

                    break;
                }
            }

            return true;
        }

        /// <summary>Gets the number of rows that were not saved because they were missing required information.</summary>
        public int InvalidRowCount { get; protected set; }

        /// <summary>
        /// Updates whether the sheet has dimension or driver columns.
        /// </summary>
        public bool HasDimensionAndDriverColumns
        {
            get
            {
                // A null model or map compares null with 0, which is false.
                return SheetModel?.dimsAndDrivers?.Count > 0;
            }
        }
    }
}
