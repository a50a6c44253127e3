/*
 * Abstracts one planning worksheet: its session, view mode and selection, the SheetBean model, the
 * AccountTree of rows, the change list, and Excel row, column and cell operations.
 * AccountSplitController calls these in this order: change the AccountTree, then InsertRow or
 * DeleteRow at the node's xlRow, ApplyRowFormatting, PopulateRow, the RowSplitHelper's UpdateRow,
 * GroupAccounts, AddChange and finally PersistAccountTree.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.AccountSplit;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using CubeSheetBeans;
using SheetBeans;
using Dimension = ElvaVio.Planning.Client.ExcelPlanning.Dimension;
using DimensionValue = ElvaVio.Planning.Client.ExcelPlanning.DimensionValue;

namespace ElvaVio.OfficeConnect.Planning.Sheets.Interfaces
{
    public interface ISheet
    {
        ISessionInformation SessionInformation { get; }
        ViewMode ViewByMode { get; set; }
        ViewState ViewState { get; set; }
        string SerialId { get; set; }
        int CoarsestStratumId { get; set; }
        int FinestStratumId { get; set; }
        string theSelectedAccount { get; set; }
        string InstanceCode { get; set; }
        string theSelectedLevel { get; set; }
        string theSelectedVersion { get; set; }
        string theSelectedSheet { get; set; }
        string theSelectedAssumption { get; set; }
        bool CanAddCellNotes { get; }
        AccountSplitController SplitController { get; }
        SheetBean SheetModel { get; }
        AccountTree AccountTree { get; }
        bool IsReadOnly { get; }
        /// <summary>
        /// Split editing is allowed only when this equals APSheetType.Standard. Aliases such as
        /// PlanningGrid and STANDARD_VIEW_SHEET share that value, so they pass too.
        /// </summary>
        APSheetType PlanningSheetType { get; }

        bool IsCellInDataRange(CellAddress cell);

        /// <summary>
        /// Must be false, as IsReadOnly must be, before a split can be added, edited, renamed or
        /// deleted.
        /// </summary>
        bool IsInEditMode { get; }
        /// <summary>
        /// The row used by the split commands that act on the selected row. When it is null the Can
        /// checks and rename return false or do nothing, while AddSplit and DeleteSplit throw
        /// ArgumentNullException.
        /// </summary>
        AccountTreeNode SelectedRow { get; }
        /// <summary>
        /// May be null. A null version counts as not a Delta version, which blocks splits on
        /// plan-by-delta accounts.
        /// </summary>
        Version Version { get; }
        string VersionId { get; }
        /// <summary>
        /// The level id used in split requests and changes, except in ViewByPlan mode. There the id
        /// comes from the row's nearest P or -P ancestor, with non-digits removed.
        /// </summary>
        string LevelId { get; }
        string SheetId { get; }
        int FirstRow { get; }
        int FirstColumn { get; }
        int FirstDataColumn { get; }
        CubeViewStateWrapper CubeViewState { get; set; }
        string SelectedCellValue { get; }
        bool DimensionsChanged { get; set; }
        bool IsDisableAddRowPerDac { get; }
        bool HasDimensionAndDriverColumns { get; }

        /// <summary>
        /// Takes an Excel row index. Callers pass the xlRow of a node already inserted into the
        /// AccountTree, so the tree is updated first.
        /// </summary>
        void InsertRow(int rowIndex);
        void DeleteRow(int rowIndex);
        /// <summary>
        /// DeleteSplit first tries DeleteRowIfUncommitted. Only when that returns false does it
        /// delete the row's changes and record a deleteSplit change.
        /// </summary>
        ChangeList ChangeList { get; }
        CubeMetaDataModel cubeMetaDataModel { get; set; }
        int InvalidRowCount { get; }
        void ApplyRowFormatting(int rowIndex);
        /// <summary>
        /// Fills a node's Excel row from the response cells. Rename passes an empty sequence,
        /// because only the label changes.
        /// </summary>
        void PopulateRow(AccountTreeNode node, IEnumerable<Cell> cells, Change.ChangeType changeType);
        void ClearData(AccountTreeNode node);
        Header.ColType GetGridColType(CellAddress cellAddress);
        void GroupAccounts();
        CellValueUpdateResponse BatchChange(System.Action action);
        /// <summary>
        /// Records a pending change under a row id, with its RowInfo. Adding a split keys the
        /// change by the id from the server command.
        /// </summary>
        void AddChange(string rowId, RowInfo rowInfo, Change change);
        void UpdateChange(Change chg, ColumnId columnId, CellChangeValue value, Change.ChangeType changeType);
        void CellUpdated(string row, string col, string finalValue, bool blankValue, double value, bool isNumeric,
            Dimension dimension);


        /// <summary>
        /// Derives slots from a row and the response cells. DeleteSplit computes them before the
        /// node is removed and uses them for the parentRowUpdate change when a total row existed.
        /// </summary>
        IEnumerable<Slot> GetTimeslots(AccountTreeNode splitRow, IEnumerable<Cell> cells, bool includeShadowColumns);

        /// <summary>
        /// Called last after each split is added or deleted, once the tree, the Excel rows and the
        /// changes have all been updated.
        /// </summary>
        void PersistAccountTree();

        ColumnId GetColumnId(int xlColumn);
        ColumnId GetColumnIdForRelativeTimeslot(int relativeTimeslot);
        ColumnItem GetColumnItemByExcelColumn(int excelColumn);
        int toAbsoluteGridColumnNumber(int xlColumn);

        int GetExcelColumnIndex(ColumnId columnId);

        int GetExcelColumnIndex(string headerId);

        int? GetExcelRowNumber(string rowId);

        GridCell GetGridCell(CellAddress cell, out AccountTreeNode row);
        GridCell GetGridCell(CellAddress cell);

        GridCell GetGridCell(string rowId, ColumnId columnId);


        AccountTreeNode xlRowToAcctRow(int xlRow);

        string xlRowToAcctId(int xlRow, out string parentAccountId, out string accountName, out bool isSplit);

        string GetRowIds(AccountTreeNode row, out string parentAccountId, out string accountName, out bool isSplit);

        string GetRowInfo(ISessionInformation environment, int xlRow, out RowInfo rowInfo);

        Tuple CellToTuple(CellAddress cell);
        Tuple CellToTuple(int xlRow, int xlCol);

        /// <summary>
        /// Must be true for split edits. DeleteSplit calls InvalidateModelSerialId when the server
        /// reports a model timeout.
        /// </summary>
        bool HasCurrentSerialId { get; set; }
        void InvalidateModelSerialId();
        Header GetGridCellHeader(int xlColumn);
        Header GetGridCellHeader(ColumnId columnId);

        IEnumerable<DimensionValue> GetDimensionValueListIfWritable(PlanningCell planningCell);

        Driver GetAPDriver(int xlColumn);

        bool GetCanSplitByColumnId(string columnId);

        Dimension getAPDimensionFromColIdString(string colId);

        void AddNote(CellAddress cell, string note);

        void DeleteNote(CellAddress cell);

        PlanningCell GetPlanningCell(CellAddress cell);

        SheetChangeController SheetChangeController { get; }

        ModelSheetController CreateModelSheetController();

        Level GetLevelById(string levelId);

        string GetLevelId(CellAddress cellAddress);

        string GetCellValueId(CellAddress cellAddress);

        Level SelectedLevel { get; }

        void PostProcessRow(AccountTreeNode row);

        string GetAssignablePlanName(string id);

        string GetAssignablePlanId(string name);

        bool IsCellReadOnly(CellAddress cellAddress);

        bool IsCellReadOnly(string rowId, ColumnId columnId);
        
        /// <summary>
        /// Obtained before rows are inserted or deleted and used after PopulateRow. The flag is
        /// true when a split creates or removes the parent's total row.
        /// </summary>
        RowSplitHelper GetRowSplitHelper(int row, bool handleFormulas);

        void LoadSheetStructureInfo(PlanningSheet structureSheet);
        void ClearFormulasCache();
        bool IsColumnNumeric(string columnId);
    }
}
