/*
 * Wraps one Excel worksheet as a planning sheet. It keeps the sheet's grid model (SheetBean),
 * account tree and change list, and maps between Excel cells and planning row and column ids.
 * Selection properties such as level, version, sheet, assumption and account are read lazily from
 * per-sheet attributes through ThisAddIn.InternalGetter and written back with InternalSetter. Cell
 * edits go through CellUpdated into ApplyUpdates, which sends them to the adaptive client's
 * CsvUpdate unless offline, applies the returned lock info and dimension lists, and restyles the
 * edited cells; BatchChange collects several edits and sends them in one call. The named data,
 * data-with-accounts and header ranges are rebuilt from dataRows and the visible header count, and
 * filtered-dimension lookups and row lock info are stored in custom XML parts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Planning.Sheets.AccountSplit;
using ElvaVio.Planning.Client.ExcelPlanning;
using ElvaVio.Common;
using Excel = Microsoft.Office.Interop.Excel;
using ElvaVio.Planning.Client;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace ElvaVio.Planning.ExcelAddIn
{
    using SheetBean = SheetBeans.SheetBean;
    using Dimension = ElvaVio.Planning.Client.ExcelPlanning.Dimension;
    using DimensionValue = ElvaVio.Planning.Client.ExcelPlanning.DimensionValue;
    using PlanningClientException = ElvaVio.OfficeConnect.Planning.Sheets.PlanningClientException;
    using GridCell = SheetBeans.GridCell;
    using CubeMetaDataModel = CubeSheetBeans.CubeMetaDataModel;
    using CubeVal = CubeSheetBeans.CubeVal;
    using Header = SheetBeans.Header;
    using Tuple = CubeSheetBeans.Tuple;
    using ColType = SheetBeans.Header.ColType;

    /// <summary>
    /// Built only through CreateAdaptiveSheet, because the constructor is private and Initialize
    /// must run after the constructor's deserialization.
    /// </summary>
    public class AdaptiveSheet : BaseSheet
    {
        /// <summary>
        /// Custom property name whose value is the id of the custom XML part holding the JSON of
        /// filteredDimensionsLookup.
        /// </summary>
        private const string FilteredDimensionLookupKey = "FilteredDimensionLookupKey";
        /// <summary>
        /// Key of the custom XML part holding rowLockInfoCollection; SaveRowLockInfo writes it and
        /// ClearRowLockInfo deletes it.
        /// </summary>
        private const string DacLockInfoCollectionKey = "DacLockInfoCollection";

        public const string AdaptiveReportingCustomProperty = "AdaptiveReportingSheetKey";
        public const string AdaptivePlanningCustomProperty = "AdaptivePlanningSheet";

        /// <summary>
        /// Difference between an Excel row and the account tree lookup index in SelectedRow; a
        /// selection on row 5 looks up node 3.
        /// </summary>
        private const int RowOffset = 2;
        private const string NumberFormat = "#,##0";
        /// <summary>
        /// With FirstRow 1 this puts the header on row 1 + 2 - 1 = 2 and the first data row on 3.
        /// </summary>
        private const int HeaderStartRow = 2;
        private const string NumberFormatForText = "@";
        /// <summary>
        /// Message of the InvalidOperationException thrown by GetCellValueId and GetLevelId for an
        /// empty address.
        /// </summary>
        private const string CellAddressShouldNotBeEmptyMessage = "Expected cell address to not be empty";

        /// <summary>
        /// True only while BatchChange is running its action; AddChange and UpdateChange then skip
        /// their per-change serialization, and BatchChange does it once at the end.
        /// </summary>
        private bool inBatchChange;
        /// <summary>
        /// Non-null only during BatchChange; CellUpdated appends to it instead of sending each
        /// cell, and BatchChange sends the whole list in its finally block.
        /// </summary>
        private List<Tuple<Cell, Dimension>> updatedCells;

        public override ISessionInformation SessionInformation
        {
            get { return thisAddin; }
        }

        public ThisAddIn thisAddin;
        public Excel.Worksheet m_Sheet;

        /// <summary>
        /// Backing field written directly by deserializeObjects, so loading a grid from the sheet
        /// does not serialize it back or rebuild gridHelper the way the grid setter does.
        /// </summary>
        private SheetBean _grid;
        /// <summary>
        /// Built from the current grid; getDimensionValueFromCell creates it on demand when the
        /// grid came from deserializeObjects.
        /// </summary>
        private SheetBeanGridHelper gridHelper;
        /// <summary>
        /// Lock state per row, filled from the sheet's custom XML, copied in cloneFrom and merged
        /// in UpdateLockInfo; it is replayed onto the account tree by LoadDacLockInfoCollection.
        /// </summary>
        private RowLockInfo rowLockInfoCollection;
        public readonly object gridLock = new Object();

        public SheetBean grid
        {
            get
            {
                return _grid;
            }
            // Monitor.TryEnter does not wait, so the assignment and save go ahead even when
            // another thread holds gridLock, and Exit runs only when this call took the lock. A
            // non-null value is serialized to the sheet by saveGrid and gets a fresh gridHelper;
            // null only clears the field and keeps the old gridHelper.
            set
            {
                var lockEntered = false;
                try
                {
                    if (Monitor.TryEnter(gridLock))
                    {
                        lockEntered = true;
                    }
                    _grid = value;
                    if (_grid != null)
                    {
                        saveGrid(_grid);
                        // Initialize helper for getting dimension values
                        gridHelper = new SheetBeanGridHelper(_grid);
                    }
                }
                finally
                {
                    if (lockEntered)
                    {
                        Monitor.Exit(gridLock);
                    }
                }
            }
        }
        /// <summary>
        /// Number of data rows the named ranges cover; set from the account tree count on load and
        /// moved by one in InsertRow and DeleteRow before UpdateSheetRanges runs.
        /// </summary>
        public int dataRows;
        public int dataCols;
        /// <summary>
        /// Cleared by Clear and printed into the checksum by genAcctCheckSum.
        /// </summary>
        public List<AccountTree> measureGroups;
        /// <summary>
        /// Copied in cloneFrom by re-resolving its A1 address on this sheet.
        /// </summary>
        public Excel.Range filterRange;

        public Excel.Range PlanningSheetDataRange
        {
            get
            {
                return ExcelAddinUtilities.GetAdaptiveDataRange(m_Sheet);
            }
        }

        public override int FirstRow
        {
            get { return 1; }
        }

        public override int HeaderRow
        {
            get { return FirstRow + HeaderStartRow - 1; }
        }

        public override int FirstDataRow
        {
            get { return HeaderRow + 1; }
        }

        public override int FirstColumn
        {
            get { return 1; }
        }
        public int LastColumn
        {
            // With 13 visible headers and FirstColumn 1 the last column is 13; this reads
            // SheetModel with no null check.
            get { return FirstColumn + SheetModel.VisibleHeaderCount - 1; }
        }
        public bool HasHeaderColumn
        {
            // False when no grid model is loaded.
            get { return SheetModel?.HasHeaderColumn ?? false; }
        }

        public override int FirstDataColumn
        {
            get
            {
                // When column A holds the account header column, data starts in column 2;
                // otherwise it starts in column 1.
                return HasHeaderColumn
                    ? FirstColumn + 1
                    : FirstColumn;
            }
        }
        public CubeDimensionController CubeDimLoader { get; set; }
        public Dictionary<string, string> CubeDimensionNameToId { set; get; }
        public Dictionary<string, string> CubeDimensionIdToName { set; get; }
        public Dictionary<string, Dictionary<string, string>> CubeDimensionValueIdToName { set; get; }

        private ViewMode viewByMode;
        public override ViewMode ViewByMode
        {
            get
            {
                return viewByMode;
            }
            set
            {
                // The mode is stored as its numeric value ("D" format), and only when it changes;
                // the constructor reads it back with Enum.TryParse, which accepts numeric strings.
                if (viewByMode != value)
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.VIEWBYMODE.ToString(), value.ToString("D"));
                    viewByMode = value;
                }
            }
        }

        private string _theSelectedLevel = null;
        public sealed override string theSelectedLevel
        {
            get
            {
                
                // A cached "none" counts as unset, so the value is read from the sheet attribute
                // again.
                if (_theSelectedLevel == null || _theSelectedLevel.Equals("none"))
                {
                    _theSelectedLevel = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.LEVEL.ToString());
                }
                return _theSelectedLevel;
            }
            set
            {
                // The null-conditional comparison is true only for a non-null value other than
                // "none", so this setter never stores null or "none".
                if (_theSelectedLevel != value && value?.Equals("none") == false)
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.LEVEL.ToString(), value);
                    _theSelectedLevel = value;
                }
            }
        }

        private string selectedLevelId;
        public string SelectedLevelId
        {
            get
            {
                // Cached after the first read; a null attribute result is read again on the next
                // access.
                if (selectedLevelId == null)
                {
                    selectedLevelId = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.LEVEL_ID_KEY.ToString());
                }
                return selectedLevelId;
            }
            set
            {
                if (selectedLevelId != value)
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.LEVEL_ID_KEY.ToString(), value);
                    selectedLevelId = value;
                }
            }
        }
        public AccountTree accountRows;
        private string _theSelectedAccount = null;
        public override string theSelectedAccount
        {
            get
            {
                if (_theSelectedAccount == null)
                {
                    _theSelectedAccount = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.ACCOUNT.ToString());
                }
                return _theSelectedAccount;
            }
            set
            {
                if (_theSelectedAccount != value)
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.ACCOUNT.ToString(), value);
                    _theSelectedAccount = value;
                }
            }
        }
        private string instanceCode = null;
        public override string InstanceCode
        {
            get
            {
                if (instanceCode == null)
                {
                    instanceCode = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.INSTANCECODE.ToString());
                }
                return instanceCode;
            }
            set
            {
                // A new code is stored only while the current code is empty, or while both the
                // selected sheet and assumption are empty; otherwise the assignment is ignored
                // without error. Reading InstanceCode here can itself load the cached value from
                // the sheet.
                if (String.IsNullOrEmpty(this.InstanceCode) || (String.IsNullOrEmpty(this.theSelectedSheet) && String.IsNullOrEmpty(this.theSelectedAssumption)))
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.INSTANCECODE.ToString(), value);
                    instanceCode = value;
                }
            }
        }
        public String SelectedAccountName { get; set; }
        private string _theSelectedSheetLevel = null;
        /// <summary>
        /// Held in memory only, unlike the neighbouring properties that are written to sheet
        /// attributes.
        /// </summary>
        public String theSelectedSheetLevel
        {
            get
            {
                return _theSelectedSheetLevel;
            }
            set
            {
                if (_theSelectedSheetLevel != value)
                {
                    _theSelectedSheetLevel = value;
                }
            }
        }
        private string _theSelectedSheet = null;
        public override string theSelectedSheet
        {
            get
            {
                if (_theSelectedSheet == null)
                {
                    _theSelectedSheet = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.SHEETS.ToString());
                }
                return _theSelectedSheet;
            }
            set
            {
                // Null or empty values are ignored, so an existing sheet selection cannot be
                // cleared through this setter.
                if (!string.IsNullOrEmpty(value) && _theSelectedSheet != value)
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.SHEETS.ToString(), value);
                    _theSelectedSheet = value;
                }
            }
        }
        private string _theSelectedSheetId = null;
        public String theSelectedSheetId
        {
            get
            {
                if (_theSelectedSheetId == null)
                {
                    _theSelectedSheetId = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.SHEETID.ToString());
                }
                return _theSelectedSheetId;
            }
            set
            {
                if (_theSelectedSheetId != value)
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.SHEETID.ToString(), value);
                    _theSelectedSheetId = value;
                }
            }
        }
        private string _thePreviousSelectedSheet = null;
        /// <summary>
        /// Held in memory only; nothing here writes it to the sheet.
        /// </summary>
        public String thePreviousSelectedSheet
        {
            get
            {
                return _thePreviousSelectedSheet;
            }
            set
            {
                if (_thePreviousSelectedSheet != value)
                {
                    _thePreviousSelectedSheet = value;
                }
            }
        }
        private string _theSelectedVersion = null;
        public sealed override string theSelectedVersion
        {
            get
            {
                
                if (_theSelectedVersion == null || _theSelectedVersion.Equals("none"))
                {
                    _theSelectedVersion = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.VERSION.ToString());
                }
                return _theSelectedVersion;
            }
            set
            {
                // Unlike the other setters there is no equality check, so any value other than
                // null or "none" is written to the sheet attribute on every set.
                if (value?.Equals("none") == false)
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.VERSION.ToString(), value);
                    _theSelectedVersion = value;
                }
            }
        }
        private string _theSelectedAssumption = null;
        public override string theSelectedAssumption
        {
            get
            {
                if (_theSelectedAssumption == null)
                {
                    _theSelectedAssumption = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.ASSUMPTION.ToString());
                }
                return _theSelectedAssumption;
            }
            set
            {
                // Null or empty values are ignored, as in theSelectedSheet.
                if (!string.IsNullOrEmpty(value) && _theSelectedAssumption != value)
                {
                    ThisAddIn.InternalSetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.ASSUMPTION.ToString(), value);
                    _theSelectedAssumption = value;
                }
            }
        }
        public override APSheetType PlanningSheetType
        {
            // Resolved by the add-in on every read rather than cached here.
            get { return thisAddin.GetSheetType(this); }
        }

        public override bool IsCellInDataRange(CellAddress cell)
        {
            // Tested against the "AdaptiveDataRange" name that UpdateSheetRanges maintains, so a
            // cell outside the current data rows or columns is outside the range.
            var xlCell = this.m_Sheet.Cells[cell.Row, cell.Column] as Excel.Range;
            return ExcelAddinUtilities.SelectionInNamedRange(thisAddin.Application, m_Sheet, xlCell, "AdaptiveDataRange");
        }

        public override bool IsInEditMode
        {
            get { return thisAddin.editMode; }
        }

        private readonly AccountSplitController splitController;
        public override AccountSplitController SplitController
        {
            get { return splitController; }
        }

        public override SheetBean SheetModel
        {
            get { return grid; }
        }

        public override bool IsDisableAddRowPerDac
        {
            get
            {
                return grid?.IsDisableAddRowPerDac ?? false; 
            }
        }

        public override AccountTree AccountTree
        {
            get
            {
                return accountRows;
            }
        }

        /// <summary>
        /// Tests the backing field, not the getter, so this is true until the getter has loaded a
        /// value or the setter has stored one.
        /// </summary>
        public bool isSelectedSheetNull()
        {
            if (_theSelectedSheet == null)
                return true;
            return false;
        }


        private string _groupAccountsSetting;
        public bool groupAccountsSetting
        {
            get
            {
                // The string "1" is the default handed to the template, while preserveFormatting
                // passes "0"; the template keeps the cached string in the ref field.
                return ThisAddIn.boolGetterTemplate(m_Sheet, "1", ref _groupAccountsSetting, RibbonViewModel.ATTRIBUTE_KEYS.GROUPACCOUNTS);
            }
            set
            {
                ThisAddIn.boolSetterTemplate(m_Sheet, value, ref _groupAccountsSetting, RibbonViewModel.ATTRIBUTE_KEYS.GROUPACCOUNTS);
            }
        }

        public string _preserverFormatting;
        public bool preserveFormatting
        {
            get
            {
                return ThisAddIn.boolGetterTemplate(m_Sheet, "0", ref _preserverFormatting, RibbonViewModel.ATTRIBUTE_KEYS.PRESERVEFORMATTING);
            }
            set
            {
                ThisAddIn.boolSetterTemplate(m_Sheet, value, ref _preserverFormatting, RibbonViewModel.ATTRIBUTE_KEYS.PRESERVEFORMATTING);
            }
        }

        public static AdaptiveSheet CreateAdaptiveSheet(ThisAddIn addIn, Excel.Worksheet sheet)
        {
            AdaptiveSheet adaptiveSheet = new AdaptiveSheet(addIn, sheet);
            // Initialize runs after the constructor so CanAddCellNotes reads the grid deserialized
            // there.
            adaptiveSheet.Initialize();
            return adaptiveSheet;
        }

        /// <summary>
        /// Maps a key to the set of sheet coordinates filed under it; AddFilteredDimensionLookup
        /// removes a coordinate from every set before adding it, so each coordinate sits under at
        /// most one key.
        /// </summary>
        private Dictionary<string, HashSet<PlanningSheetCoordinate>> filteredDimensionsLookup = new Dictionary<string, HashSet<PlanningSheetCoordinate>>();

        /// <summary>
        /// Order matters: deserializeObjects fills the grid, cube metadata and row lock info first,
        /// the account tree is read next using the grid's sheet type, and lock info is replayed
        /// last because it looks rows up in the account tree. With a null worksheet only the two
        /// controllers are created.
        /// </summary>
        private AdaptiveSheet(ThisAddIn addIn, Excel.Worksheet sheet)
        {
            thisAddin = addIn;
            m_Sheet = sheet;
            measureGroups = new List<AccountTree>();
            if (this.m_Sheet != null)
            {
                deserializeObjects(addIn, this.m_Sheet);
                ExcelAddinUtilities.deserializeChangeObjects(this.m_Sheet, this, (cl, cvs) =>
                {
                    ChangeList = cl;
                    CubeViewState = cvs;
                });
                // With no grid the default APSheetType is passed.
                accountRows = ExcelAddinUtilities.deserializeAccountTree(this.m_Sheet, grid?.SheetType ?? default(APSheetType));
                dataRows = accountRows?.count ?? 0;
                dataCols = grid?.Columns ?? 0;

                String viewByModeValueStr = ThisAddIn.InternalGetter(m_Sheet, RibbonViewModel.ATTRIBUTE_KEYS.VIEWBYMODE.ToString());
                // A missing or unparsable stored mode falls back to the enum's default value.
                if (!Enum.TryParse(viewByModeValueStr, out viewByMode))
                {
                    viewByMode = default(ViewMode);
                }

                if (rowLockInfoCollection != null)
                {
                    LoadDacLockInfoCollection(rowLockInfoCollection);
                }
            }
            // Both controllers receive this sheet, so they are created after the fields above are
            // set.
            splitController = new AccountSplitController(this, thisAddin);
            this.WorksheetChangeController = new WorksheetChangeController(thisAddin, this);
        }

        private void Initialize()
        {
            CanAddCellNotes = grid?.CanAddCellNotes ?? false;
        }

        /// <summary>
        /// This clone method preserves editing/unsaved information from source sheet
        /// </summary>
        /// <param name="source"></param>
        public void cloneFrom(AdaptiveSheet source)
        {
            // Setting grid to null goes through the setter with a null value, so nothing is saved;
            // the grid is then reloaded from this worksheet by deserializeObjects. The selection
            // properties are copied through their setters, so they are also written to this
            // sheet's attributes. Row lock info from deserializeObjects is replaced by the
            // source's collection, and a planning custom property id takes precedence over a
            // reporting one.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            // DO NOT COPY THE ACCOUNT TREE FROM SOURCE
            IsReadOnly = source.IsReadOnly;
            dataCols = source.dataCols;
            dataRows = source.dataRows;
            // The source range is turned into an A1 address and resolved on this worksheet, so the
            // copy covers the same cells on this sheet instead of pointing at the source sheet.
            filterRange = source.filterRange != null ? m_Sheet.Range[source.filterRange.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1, Missing.Value, Missing.Value], Missing.Value] : null;
            grid = null;
            ExcelAddinUtilities.deserializeChangeObjects(this.m_Sheet, source, (cl, cvs) =>
            {
                ChangeList = cl;
                CubeViewState = cvs;
            });
            theSelectedLevel = source.theSelectedLevel;
            SelectedLevelId = source.SelectedLevelId;
            theSelectedVersion = source.theSelectedVersion;
            theSelectedAssumption = source.theSelectedAssumption;
            theSelectedSheet = source.theSelectedSheet;
            // This call also overwrites rowLockInfoCollection, which is why the source's
            // collection is assigned right after it.
            deserializeObjects(thisAddin, this.m_Sheet);
            rowLockInfoCollection = source.rowLockInfoCollection;
            string id = null;
            if (!String.IsNullOrEmpty((id = ThisAddIn.getAdaptivePlanningCustomPropertyValue(source.m_Sheet))))
            {
                ThisAddIn.InternalSetter(m_Sheet, AdaptivePlanningCustomProperty, id);
            }
            else if (!String.IsNullOrEmpty((id = ThisAddIn.getAdaptiveReportingCustomPropertyValue(source.m_Sheet))))
            {
                ThisAddIn.InternalSetter(m_Sheet, AdaptiveReportingCustomProperty, id);
            }
            if (rowLockInfoCollection != null)
            {
                LoadDacLockInfoCollection(rowLockInfoCollection);
            }
            ElvaVio.Common.Logger.WriteVerbose("Clone AdaptiveSheet name:" + this.m_Sheet.Name);
        }
        public void saveGrid(SheetBean grid)
        {
            // "-1" is stored as the level id when LevelId is null or empty.
            string levelIdStr = String.IsNullOrEmpty(this.LevelId) ? "-1" : this.LevelId;
            ExcelAddinUtilities.serializeGrid(thisAddin, grid, m_Sheet, levelIdStr);
        }
        
        public void Clear(bool retainChangeList)
        {
            // Measure groups are cleared in every case; the grid, change list and row lock info,
            // including the lock info's custom XML part, are cleared only when the change list is
            // not kept.
            this.measureGroups.Clear();
            if (!retainChangeList)
            {
                this.grid = null;
                this.ChangeList?.Clear();
                ClearRowLockInfo();
            }
        }

        public int genAcctCheckSum()
        {
            StringBuilder sb = new StringBuilder();
            // The printed account trees are concatenated in list order and hashed, so a different
            // order of groups gives a different checksum; compare only with checksums from the
            // same process, since string hash codes are not guaranteed stable across runs.
            measureGroups.ForEach(t =>
            {
                sb.Append(t.printTree(null));
            });
            return sb.ToString().GetHashCode();
        }

        public Excel.Range addAdaptiveDataRangeWithAccounts(Excel.Range ar)
        {
            Excel.Range adwar = null;
            if (ar != null)
            {
                // The data range is widened by one column and shifted one column left so it
                // includes the header column; data B3:M12 becomes A3:M12.
                if (HasHeaderColumn)
                {
                    adwar = ar.Resize[ar.Rows.Count, ar.Columns.Count + 1];
                    adwar = adwar.Offset[0, -1];
                }
                else
                {
                    adwar = ar;
                }
                m_Sheet.Names.Add("AdaptiveDataRangeWithAccounts", adwar, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            }
            return adwar;
        }

        public void UpdateSheetRanges()
        {
            // The header column is not counted as data; with 13 visible headers and a header
            // column there are 12 data columns.
            int visibleCols = HasHeaderColumn ? SheetModel.VisibleHeaderCount - 1 : SheetModel.VisibleHeaderCount;
            // With no rows or no data columns the data names are deleted and the header name is
            // left as it was.
            if (dataRows <= 0 || visibleCols <= 0)
            {
                this.m_Sheet.deleteNamedRange("AdaptiveDataRange");
                this.m_Sheet.deleteNamedRange("AdaptiveDataRangeWithAccounts");
                return;
            }
            // Update adaptivedata
            Excel.Range startCell = this.m_Sheet.Cells[FirstDataRow, FirstDataColumn] as Excel.Range;
            Excel.Range data = startCell.Resize[dataRows, visibleCols];
            m_Sheet.Names.Add("AdaptiveDataRange", data, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);

            // Update adaptivedataWithAccounts
            addAdaptiveDataRangeWithAccounts(data);

            // Update adaptiveheader
            Excel.Range headerStartCell = m_Sheet.Cells[HeaderRow, FirstColumn] as Excel.Range;
            // The header range spans the header column too, so it is one cell wider than the data
            // range when there is one.
            Excel.Range headerRange = headerStartCell.Resize[1, HasHeaderColumn ? visibleCols + 1 : visibleCols];
            m_Sheet.Names.Add("AdaptiveHeaderRange", headerRange, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
        }

        public override int? GetExcelRowNumber(string rowId)
        {
            if (string.IsNullOrEmpty(rowId)) { throw new ArgumentException("Value can't be null or empty", nameof(rowId)); }

            // Returns null when no account node has this id.
            AccountTreeNode node = AccountTree.lookupNodeByAid(rowId);
            return node?.xlRow;
        }

        public Excel.Range GetExcelCell(PlanningSheetCoordinate coordinate)
        {
            if (coordinate == null)
            {
                throw new ArgumentNullException(nameof(coordinate));
            }

            // Null is returned when either the row id or the column id cannot be mapped to the
            // sheet.
            int? row = GetExcelRowNumber(coordinate.RowId);
            if (row == null) { return null; }

            int column = GetExcelColumnIndex(coordinate.ColumnId);
            if (column == InvalidColumnIndex) { return null; }

            return this.m_Sheet.Cells[row, column] as Excel.Range;
        }

        public string GetRowLevelName(int row)
        {
            // Null when the Excel row has no account node.
            AccountTreeNode node = xlRowToAcctRow(row);
            if (node == null)
            {
                return null;
            }
            // A plan name wins; in account view, split and total rows take their parent's name;
            // all other rows use their own name.
            if (!String.IsNullOrEmpty(node.PlanName))
            {
                return node.PlanName;
            }
            else if (ViewByMode == ViewMode.ACCOUNT)   // If view by account
            {
                // TotalRows
                if (node.IsSplit || node.IsTotal)
                {
                    return node.parent?.name;
                }
            }
            return node.name;
        }

        /// <summary>
        /// Return parent account id for different cases:
        /// 1. NODE: split account
        ///      CASE modeled sheet: return its input account
        /// 2. NODE: normal account
        ///      return its real parent account
        /// </summary>
        /// <param name="accountNode"></param>
        /// <returns></returns>
        public string GetParentAccountId(AccountTreeNode accountNode)
        {
            if (accountNode == null)
            {
                throw new ArgumentNullException(nameof(accountNode));
            }

            // For split rows on modeled sheets the grid's input account id is returned; otherwise
            // the parent's id, or null for a root node.
            if (accountNode.IsSplit && PlanningSheetType == APSheetType.MODELED)
            {
                // If a split row, and a modeled sheet, then parent of a split row varies from account to account.
                // There's no guarantee it will also be split.  In fact, it's quite unlikely that it will be split.
                // Split account parent appears to be the input account
                return grid.InputAccountId;
            }
            else
            {
                return accountNode.parent?.acctId;
            }
        }

        public string GetRowLevelId(int row)
        {
            AccountTreeNode node = xlRowToAcctRow(row);
            if (node == null)
            {
                return null;
            }
            // Ids starting with "P" in either case are passed through stripNonDigitsFromIDVal; in
            // account view split and total rows use the parent's id instead, and other rows use
            // their own id.
            if (node.acctId != null && node.acctId.StartsWith("P", StringComparison.OrdinalIgnoreCase))
            {
                return Utilities.stripNonDigitsFromIDVal(node.acctId);
            }
            else if (ViewByMode == ViewMode.ACCOUNT)   // If view by account
            {
                // TotalRows
                if (node.IsSplit || node.IsTotal)
                {
                    return node.parent?.acctId != null ? Utilities.stripNonDigitsFromIDVal(node.parent?.acctId) : null;
                }
            }

            return node.acctId != null ? Utilities.stripNonDigitsFromIDVal(node.acctId) : null;
        }

        public override CellValueUpdateResponse BatchChange(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // A fresh list for each batch; CellUpdated appends to it while the action runs.
            updatedCells = new List<Tuple<Cell, Dimension>>();
            this.inBatchChange = true;
            CellValueUpdateResponse response = null;
            try
            {
                // If the action throws, the collected cells are still sent in the finally block
                // and the exception then continues to the caller.
                action();
            }
            finally
            {
                try
                {
                    // All collected cells go to the server in one ApplyUpdates call, after which
                    // the change objects are serialized and the add-in notified once for the whole
                    // batch. The inner finally resets the flag and the list even if sending fails,
                    // so later edits are not left in batch mode. An empty batch returns null.
                    response = ApplyUpdates(updatedCells);
                    updatedCells = null;
                    ExcelAddinUtilities.SerializeChangeObjects(this.m_Sheet, this.ChangeList, this.CubeViewState);
                    thisAddin.NotifySheetChanged();
                }
                finally
                {
                    updatedCells = null;
                    inBatchChange = false;
                }
            }
            return response;
        }

        public override void AddChange(string rowId, RowInfo rowInfo, Change change)
        {
            // A null change is ignored; outside a batch each added change is serialized to the
            // sheet and the add-in notified at once.
            if (change == null) { return; }
            ChangeList.AddChange(rowId, rowInfo, change);
            if (!inBatchChange)
            {
                ExcelAddinUtilities.SerializeChangeObjects(this.m_Sheet, this.ChangeList, this.CubeViewState);
                thisAddin.NotifySheetChanged();
            }
        }

        public override void UpdateChange(Change chg, ColumnId columnId, CellChangeValue value, Change.ChangeType changeType)
        {
            if (chg == null)
            {
                throw new ArgumentNullException(nameof(chg));
            }
            if (this.ChangeList == null)
            {
                throw new InvalidOperationException("The Change List is null, which prohibits updates.");
            }
            // Outside a batch the change objects are serialized at once; unlike AddChange, no
            // sheet-changed notification is sent here.
            chg.Update(columnId, value, changeType);
            if (!inBatchChange)
            {
                ExcelAddinUtilities.SerializeChangeObjects(this.m_Sheet, this.ChangeList, this.CubeViewState);
            }
        }

        public override void CellUpdated(string row, string col, string finalValue, bool blankValue, double value, bool isNumeric, Dimension dimension)
        {
            Cell cell;
            // A blank edit becomes a cell with no value, a numeric edit carries the double, and
            // anything else carries finalValue as text.
            if (blankValue)
            {
                cell = new Cell(row, col);
            }
            else if (isNumeric)
            {
                cell = new Cell(row, col, value);
            }
            else
            {
                cell = new Cell(row, col, finalValue);
            }

            // Inside BatchChange the pair is queued; otherwise it is sent on its own right away
            // and the response is discarded.
            if (updatedCells != null)
            {
                updatedCells.Add(new Tuple<Cell, Dimension>(cell, dimension));
            }
            else
            {
                var pair = new List<Tuple<Cell, Dimension>>();
                pair.Add(new Tuple<Cell, Dimension>(cell, dimension));
                ApplyUpdates(pair);
            }
        }

        // An IEnumerable is used because we expect to submit multiple cells with dimensions and a single cell without dimensions
        private CellValueUpdateResponse ApplyUpdates(IEnumerable<Tuple<Cell, Dimension>> cellPairs)
        {
            // Returns null without touching styles when there is nothing to send or the session is
            // inactive. Otherwise a change style is captured for each edited cell, the cells go to
            // CsvUpdate unless offline, and the styles are merged and applied in both online and
            // offline mode.
            CellValueUpdateResponse updateResponse = null;
            if (cellPairs.IsNullOrEmpty())
            {
                return null;
            }

            // Do not submit updates to grid cells if session is inactive
            if (!IsSessionActive())
            {
                return null;
            }

            var styles = new List<Styles>();
            var cells = cellPairs.Select(c => c.Item1);

            styles = new List<Styles>();

            foreach (var c in cells)
            {
                // Styles are taken from the cells' addresses before the server call, so the same
                // list is used for indirect-change handling and for restyling.
                styles.Add(Styles.GetChangeCellStyle(GetCellAddress(c)));
            }

            string message = null;
            // In offline mode nothing is sent and the response stays null, but the edited cells
            // are still restyled below.
            if (!thisAddin.OfflineMode)
            {
                try
                {
                    updateResponse = SessionInformation.AdaptiveClient.CsvUpdate(thisAddin.GetSheetVersionId(this), this.thisAddin, this.SerialId, this.InstanceCode,
                        thisAddin.GetSheetId(this), this.LevelId, this.theSelectedAccount, this.ViewByMode, cells.ToArray());
                }
                catch (PlanningClientException ex) when (ex.Key == "check-box-column-error")
                {
                    ApplicationMessageBox.Show(ex.Message);
                    return null;
                }

                message = updateResponse?.Message;
                // An outdated-resource reply clears HasCurrentSerialId and refreshes the ribbon's
                // sheet update controls.
                if (AdaptiveAPI.GetErrorType(message) == WebServiceErrorType.RESOURCE_OUTDATED)
                {
                    InvalidateModelSerialId();
                }

                this.WorksheetChangeController.HandleIndirectChanges(styles, updateResponse);

                if (updateResponse?.DacLockInfo?.Any() == true)
                {
                    UpdateLockInfo(updateResponse.DacLockInfo);
                }
                // Zero when there is no response or no failed-row list.
                InvalidRowCount = updateResponse?.DacCheckFailedRows?.Count ?? 0;

                // If any of the edited cells is in the budget column then update drop down list
                if (cellPairs.Any((cellPair) => cellPair.Item2 != null))
                {
                    UpdateDimensionLists(new RangeValidationHelper(this, theSelectedSheetId), cellPairs);
                }
            }

            // Sorting by row then column puts horizontally adjacent cells next to each other so
            // the loop below can join them.
            styles.Sort((Styles x, Styles y) =>
            {
                int result = x.xlStartRow.CompareTo(y.xlStartRow);
                if (result == 0)
                {
                    return x.xlStartCol.CompareTo(y.xlStartCol);
                }
                return result;
            });

            var addedStyles = new StyleHelper(this, StyleOptions.IncludeDefaults);

            // Neighbouring styles are joined into one span: cells on row 5, columns 3, 4 and 5,
            // with equal styles become one style covering columns 3 to 5 because xlEndCol of the
            // first is extended in place, while a cell in column 7 or a different style starts a
            // new span.
            Styles current = null;
            foreach (Styles next in styles)
            {
                if (current == null)
                {
                    current = next;
                    continue;
                }
                if (next.xlStartRow == current.xlStartRow && next.xlStartCol == current.xlEndCol + 1 && next.same(current))
                {
                    current.xlEndCol++;
                    continue;
                }
                addedStyles.AddToLookup(current);
                current = next;
            }
            // The last open span is added after the loop, since the loop only adds a span when the
            // next one differs.
            if (current != null)
            {
                addedStyles.AddToLookup(current);
            }
            addedStyles.ApplyStyleRanges();

            return updateResponse;
        }

        public Excel.Range getXLRangeFromAdaptiveCell(Cell cell)
        {
            if (cell == null) { throw new ArgumentNullException(nameof(cell)); }

            CellAddress cellAddress = GetCellAddress(cell);
            return GetRange(cellAddress);
        }

        public Excel.Range GetRange(CellAddress cellAddress)
        {
            // Null for the empty address or any row or column below 1.
            if (cellAddress == CellAddress.Empty || cellAddress.Column < 1 || cellAddress.Row < 1)
            {
                return null;
            }

            return this.m_Sheet.Cells[cellAddress.Row, cellAddress.Column] as Excel.Range;
        }

        public async Task<FormulaAccessTaskResponse> RetrieveFormulaForCell(Excel.Range range, bool delayExecution)
        {
            // Only a single-cell range is looked up; multi-cell or null ranges give the default
            // response.
            if (range == null || range.Cells?.Count != 1)
            {
                return default(FormulaAccessTaskResponse);
            }

            // No formula for xlrow cells
            GridCell gridCell = GetGridCell(new CellAddress(range.Row, range.Column), out AccountTreeNode acctRow);
            // Cells with no grid cell, no formula flag or an empty formula index also give the
            // default response without calling the base class.
            if (gridCell == null || !gridCell.hasFormula || string.IsNullOrEmpty(gridCell.fmlaNdx))
            {
                return default(FormulaAccessTaskResponse);
            }
            return await base.RetrieveFormulaForCell(new CellAddress(range.Row, range.Column), delayExecution);
        }

        public String toCN(GridCell cell)
        {
            String cv = null;
            // Returns the note text stored in grid.cellNotes under the cell's note index, or null
            // for a null cell or an index with no note.
            if (cell != null && !grid.cellNotes.TryGetValue(cell.nteNdx, out cv))
            {
                cv = null;
            }
            return cv;
        }

        public ColType getGridColType(Excel.Range cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException(nameof(cell));
            }
            return GetGridColType(new CellAddress(cell.Row, cell.Column));
        }

        public Header GetGridCellHeader(CellAddress cellAddress)
        {
            return GetGridCellHeader(cellAddress.Column);
        }

        /// <summary>
        /// Only columns listed in grid.dimsAndDrivers as a Dimension give a value; other columns
        /// give null. The cell holds the index of the dimension value as text: an empty value
        /// yields Strings.DimensionMultipleValues, otherwise the index is parsed and resolved to
        /// the value's code, or null when there is no value at that index.
        /// </summary>
        public string getDimensionValueFromCell(Cell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException(nameof(cell));
            }
            if (string.IsNullOrEmpty(cell.Coordinate?.Column))
            {
                throw new ArgumentException("Cell column information must be set.", nameof(cell));
            }

            string result = null;

            if (grid.dimsAndDrivers.TryGetValue(cell.Coordinate.Column, out ColumnItem dimension) && (dimension is Dimension))
            {
                string dimValueIndexStr = cell.Value.StringValue;
                if (string.IsNullOrEmpty(dimValueIndexStr))
                {
                    result = Strings.DimensionMultipleValues;
                }
                else
                {
                    int dimValueIndex = ParsingHelper.Parse<int>(dimValueIndexStr);
                    // Initialize helper for getting dimension values
                    if (gridHelper == null)
                    {
                        gridHelper = new SheetBeanGridHelper(grid);
                    }

                    DimensionValue dimensionValue = gridHelper.GetDimensionValue((Dimension)dimension, dimValueIndex);
                    result = dimensionValue?.Code;
                }
            }
            return result;
        }

        public override AccountTreeNode SelectedRow
        {
            get
            {
                Excel.Range targetRange = thisAddin.Application.Selection as Excel.Range;
                if (targetRange == null)
                {
                    return null;
                }
                // Range.Row is the first row of the selection, so a selection starting on row 5
                // maps to account node 3; null when there is no account tree or no range selected.
                return accountRows?.lookupNode(targetRange.Row - RowOffset);
            }
        }

        public override ElvaVio.Planning.Client.Version Version
        {
            get
            {
                return thisAddin.getVersionByName(theSelectedVersion);
            }
        }

        public override string VersionId
        {
            get
            {
                return thisAddin.getActiveVersionId();
            }
        }

        public override string LevelId
        {
            get
            {
                // The selected level's id in invariant culture, falling back to the level id
                // stored in the sheet model when no level is selected.
                string levelId = SelectedLevel?.Id.ToString(CultureInfo.InvariantCulture);
                if (String.IsNullOrEmpty(levelId))
                {
                    // Return level from sheet bean
                    levelId = this.SheetModel?.LevelId;
                }
                return levelId;
            }
        }

        public override string SheetId
        {
            get
            {
                return thisAddin.getActiveSheetId();
            }
        }

        public override string SelectedCellValue
        {
            get
            {
                Excel.Range targetRange = thisAddin.Application.Selection as Excel.Range;
                if (targetRange == null)
                {
                    return null;
                }
                // An empty cell or a multi-cell selection does not give an IConvertible value, so
                // the result is an empty string in those cases.
                var val = targetRange.Value as IConvertible;
                return val?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            }
        }

        public override void InsertRow(int rowIndex)
        {
            // Runs inside the add-in's ExecuteAction, and only columns 1 through the visible
            // header count are shifted down, not the entire row.
            thisAddin.ExecuteAction(() =>
            {
                Excel.Range firstCell = m_Sheet.Cells[rowIndex, 1] as Excel.Range;
                Excel.Range lastCell = m_Sheet.Cells[rowIndex, this.grid.VisibleHeaderCount] as Excel.Range;
                Excel.Range range = m_Sheet.Range[firstCell, lastCell];
                range.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Excel.XlInsertFormatOrigin.xlFormatFromRightOrBelow);

                // After the insert, the row at range.Row - FirstRow is read and its formats
                // cleared across the same columns.
                Excel.Range left = m_Sheet.Cells[range.Row - FirstRow, FirstColumn] as Excel.Range;
                Excel.Range right = m_Sheet.Cells[range.Row - FirstRow, this.grid.VisibleHeaderCount] as Excel.Range;
                Excel.Range newRowRange = m_Sheet.Range[left, right];

                newRowRange.ClearFormats();

                AccountTreeNode row = xlRowToAcctRow(rowIndex);
                // When the account node at rowIndex is a total row, column 1 of that row gets the
                // total label indented by the node's level.
                if (row.IsTotal)
                {
                    Excel.Range cellInNewRow = m_Sheet.Cells[newRowRange.Row, 1] as Excel.Range;
                    cellInNewRow.Value = String.Concat(Utilities.getPadding(row.level), Strings.TotalRowLabel);
                }

                // dataRows must change before UpdateSheetRanges so the named ranges grow by one
                // row.
                this.dataRows++;
                this.UpdateSheetRanges();
            });
        }

        public override void DeleteRow(int rowIndex)
        {
            thisAddin.ExecuteAction(() =>
            {
                Excel.Range firstCell = m_Sheet.Cells[rowIndex, 1] as Excel.Range;
                Excel.Range lastCell = m_Sheet.Cells[rowIndex, this.grid.VisibleHeaderCount] as Excel.Range;
                Excel.Range row = m_Sheet.Range[firstCell, lastCell];
                // Cells in columns 1 through the visible header count shift up; dataRows then
                // drops by one so the named ranges shrink.
                row.Delete(Excel.XlDirection.xlUp);
                this.dataRows--;
                this.UpdateSheetRanges();
            });
        }

        public void ApplyHeaderIndicators()
        {
            // Works on row 1 above the header row, across the visible header columns; nothing
            // happens without a grid or visible headers.
            if (this.grid == null || this.grid.VisibleHeaderCount == 0)
            {
                return;
            }
            var headerFirstCell = m_Sheet.Cells[1, FirstColumn] as Excel.Range;
            var headerLastCell = m_Sheet.Cells[1, this.grid.VisibleHeaderCount] as Excel.Range;

            var rowRange = m_Sheet.Range[headerFirstCell, headerLastCell];

            if (rowRange == null)
            {
                return;
            }
            rowRange.ClearContents();
            rowRange.EntireRow.AutoFit();

            // The null-safe chain with == true treats any missing piece as "no enabled comparison
            // version", in which case the row is reset to its default style and left empty.
            if (!(this.ViewState?.ViewStateInfo?.Time?.Calendar.VersionComparisonInfo?.ComparisonVersions.Any(v => v.Enabled) == true))
            {
                Styles.ResetRangeStyle(rowRange);
                return;
            }

            // With comparison versions enabled, the indicator row is set to half its current
            // height before styling.
            rowRange.RowHeight = rowRange.EntireRow.Height / 2;

            int i = 1;
            foreach (Header h in this.grid.header)
            {
                // Headers are matched to cells by position, the first header to cell 1, the second
                // to cell 2, and so on.
                Styles.ApplyHeaderIndicatorStyle(rowRange.Cells[i++], h);
            }
        }

        public override void ApplyRowFormatting(int rowIndex)
        {
            // With preserveFormatting on, the row is left as is and PostProcessRow is not called.
            if (preserveFormatting)
            {
                return;
            }

            AccountTreeNode row = xlRowToAcctRow(rowIndex);
            // Non-split total or parent rows get account-based row styles; every other row is
            // styled from the visible headers only.
            ICollection<Styles> rowStyles = !row.IsSplit && (row.IsTotal || row.HasChild)
                ? Styles.GetRowStyles(this, row, PlanningSheetType, StyleOptions.IncludeDefaults)
                : Styles.getRowStylesByHeader(grid.header.Where(h => !h.IsHiddenColumn).ToList(), rowIndex);
            // The base range is the header row across the visible columns; offsetting it by
            // row.index moves down to the account's row, so index 3 lands on row 5.
            var accountRowRangeBase = m_Sheet.Cells[FirstRow + HeaderStartRow - 1, FirstColumn] as Excel.Range;
            var accountRowRangeHelper = m_Sheet.Cells[FirstRow + HeaderStartRow - 1, this.grid.VisibleHeaderCount] as Excel.Range;
            var accountRowRange = m_Sheet.Range[accountRowRangeBase, accountRowRangeHelper];
            Excel.Range accountRow = accountRowRange.Offset[row.index, 0];
            accountRow = accountRow.Resize[Type.Missing, accountRowRange.Columns.Count];
            thisAddin.ExecuteAction(() =>
            {
                accountRow.ClearFormats();
                foreach (Styles style in rowStyles)
                {
                    // A row with exactly one style is styled as a whole and the loop ends when
                    // that style spans the row or the row is a total or group row; otherwise each
                    // style is applied to its own column span.
                    if (accountRow.Columns.Count == style.len
                        || (row.IsTotal || row.stGroupRow || row.groupRow))
                    {
                        if (rowStyles.Count == 1)
                        {
                            Styles.ApplyStyle(accountRow, style);
                            break;
                        }
                    }
                    // FirstRow is 1 here, so the cells are taken relative to the account row range
                    // itself, from xlStartCol to xlEndCol.
                    Excel.Range targetRange = m_Sheet.Range[accountRow.Cells[FirstRow, style.xlStartCol], accountRow.Cells[FirstRow, style.xlEndCol]] as Excel.Range;
                    Styles.ApplyStyle(targetRange, style);
                }
                if (this.HasHeaderColumn)
                {
                    // The header column's first cell is styled from the header found at
                    // row.xlColumn and the matching sheet column.
                    Header h = GetGridCellHeader(row.xlColumn);
                    var headerCell = accountRow.Cells[1, 1] as Excel.Range;
                    ColumnItem currentColumn = GetAPSheetColumnByColumnId(h.id);
                    Styles.styleColumnByHeader(row, h, currentColumn, headerCell, this.PlanningSheetType == APSheetType.MODELED, thisAddin.getActiveVersion());
                }
            });

            // Runs after the formatting so row post-processing sees the final styles; total rows
            // and rows that cannot be edited are skipped.
            if (!row.IsTotal && row.CanEdit)
            {
                PostProcessRow(row);
            }
        }

        public override void PostProcessRow(AccountTreeNode row)
        {
            thisAddin.processRowPostLanding(row, this);
        }

        public override void PopulateRow(AccountTreeNode node, IEnumerable<Cell> cells, Change.ChangeType changeType)
        {
            thisAddin.ExecuteAction(() =>
            {
                // Each cell's text value is written to its Excel cell, with the number format and
                // change style applied unless preserveFormatting is on; cells with no valid
                // address are skipped.
                foreach (var cell in cells)
                {
                    Excel.Range xlevent = getXLRangeFromAdaptiveCell(cell);
                    if (xlevent != null)
                    {
                        xlevent.Value = cell.Value.StringValue;
                        if (!this.preserveFormatting)
                        {
                            xlevent.NumberFormat = NumberFormat;
                            Styles.styleChange(xlevent);
                        }
                    }
                }
                // For input and style updates, column 1 of the node's row is rewritten as text
                // holding the indented account name; the "@" text format stops Excel from parsing
                // the name.
                if (changeType == Change.ChangeType.UPD_INPUT || changeType == Change.ChangeType.UPD_STYLE)
                {
                    var xlRow = m_Sheet.Cells[node.xlRow, 1] as Excel.Range;
                    xlRow.NumberFormat = "@";
                    xlRow.Value = String.Concat(Utilities.getPadding(node.level), node.name);
                }
            });
        }

        public override void InvalidateModelSerialId()
        {
            // Marks the model serial id as not current and asks the ribbon to refresh its sheet
            // update controls.
            HasCurrentSerialId = false;
            thisAddin.m_ribbon.InvalidateSheetUpdateControls();
        }

        public override void ClearData(AccountTreeNode node)
        {
            thisAddin.ExecuteAction(() =>
            {
                // The base range is row 2 across columns FirstColumn through the visible header
                // count; offsetting by node.index rows and one column targets columns 2 through
                // VisibleHeaderCount + 1 of the account's row, so index 3 clears row 5.
                Excel.Range firstCell = m_Sheet.Cells[2, FirstColumn] as Excel.Range;
                Excel.Range lastCell = m_Sheet.Cells[2, this.grid.VisibleHeaderCount] as Excel.Range;
                Excel.Range saveRows = m_Sheet.Range[firstCell, lastCell];
                Excel.Range saveRow = saveRows.Offset[node.index, 1];
                // Assigning an array of nulls with the same width clears the values and leaves
                // formats in place.
                saveRow.Value2 = new object[this.grid.VisibleHeaderCount];
            });
        }

        public override void GroupAccounts()
        {
            // The current groupAccountsSetting value is read and passed to the add-in, inside
            // ExecuteAction.
            thisAddin.ExecuteAction(() => thisAddin.groupAccounts(groupAccountsSetting));
        }

        public override void PersistAccountTree()
        {
            ExcelAddinUtilities.serializeAccountTree(AccountTree, m_Sheet);
        }

        public override void AddNote(CellAddress cell, string note)
        {
            Excel.Range cellRange = GetRange(cell);
            if (cellRange == null)
            {
                throw new ArgumentException("Invalid cell location", nameof(cell));
            }

            // Existing comments are cleared first so the cell holds only the new note, and the
            // cell then gets the change style; an invalid address throws.
            cellRange.ClearComments();
            cellRange.AddComment(note);
            Styles.styleChange(cellRange);
        }

        public override void DeleteNote(CellAddress cell)
        {
            Excel.Range cellRange = GetRange(cell);
            if (cellRange == null)
            {
                throw new ArgumentException("Invalid cell location", nameof(cell));
            }
            cellRange.ClearComments();
        }

        public override PlanningCell GetPlanningCell(CellAddress cell)
        {
            Excel.Range cellRange = GetRange(cell);
            if (cellRange == null)
            {
                throw new ArgumentException("Invalid cell location", nameof(cell));
            }
            return new ExcelPlanningCell(cellRange);
        }

        public void SerializeChangeObjects()
        {
            // Nothing is written when there is no worksheet or no change list.
            if (this.m_Sheet != null && this.ChangeList != null)
            {
                ExcelAddinUtilities.SerializeChangeObjects(this.m_Sheet, this.ChangeList, this.CubeViewState);
            }
        }

        private void deserializeObjects(ThisAddIn addin, Excel.Worksheet sheet)
        {
            // The grid is deserialized for the version named by theSelectedVersion, which may
            // itself be read from the sheet attribute at this point.
            Dictionary<string, object> deserialized = ExcelAddinUtilities.deserializeGrid(addin, sheet, addin.getVersionByName(theSelectedVersion));
            object value = null;
            if (deserialized.TryGetValue("grid", out value))
            {
                // Assigned to the backing field so loading does not write the grid back to the
                // sheet.
                _grid = (SheetBean)value;
                LoadSheetStructureInfo(_grid.LoadSheetStructureResponse.Sheet);
            }
            if (deserialized.TryGetValue("cubeMDM", out value))
            {
                cubeMetaDataModel = (CubeMetaDataModel)value;
            }
            // Replaces the field with whatever the custom XML part holds, so callers that need
            // other lock info, such as cloneFrom, assign it afterwards.
            rowLockInfoCollection = ExcelAddinUtilities.DeserializeFromCustomXML<RowLockInfo>(sheet, DacLockInfoCollectionKey);
        }

        internal WorksheetChangeController WorksheetChangeController { get; set; }
        public override SheetChangeController SheetChangeController => this.WorksheetChangeController;

        public override ModelSheetController CreateModelSheetController()
        {
            return new ExcelModelSheetController(this.thisAddin, this);
        }

        public override ElvaVio.Planning.Client.Level GetLevelById(string levelId)
        {
            // Null for a null or empty id and for ids not in the add-in's level table.
            ElvaVio.Planning.Client.Level level = null;
            if (!String.IsNullOrEmpty(levelId))
            {
                thisAddin.levels.TryGetValue(levelId, out level);
            }
            return level;
        }

        public string GetLevelNameById(string levelId)
        {
            return GetLevelById(levelId)?.Name;
        }

        private string GetLevelIdForCubeSheet(CellAddress cellAddress)
        {
            // Cube sheets take the level from the tuple behind the cell, as an integer string, or
            // null when there is no tuple or no level value.
            Tuple tuple = CellToTuple(cellAddress);
            CubeVal cv = tuple?.getLevelCubeVal();
            return cv?.idAsIntStr();
        }

        private string GetLevelIdForModeledSheet(CellAddress cellAddress)
        {
            // Total rows use the selected level id, rows with a plan id use it, other rows use
            // their nonzero level number as text, and level 0 gives null.
            AccountTreeNode node = xlRowToAcctRow(cellAddress.Row);
            if (node.IsTotal)
            {
                return SelectedLevelId;
            }
            else if (!String.IsNullOrEmpty(node.PlanId))
            {
                return node.PlanId;
            }
            else if (node.level != 0)
            {
                return node.level.ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        public override string GetCellValueId(CellAddress cellAddress)
        {
            if (cellAddress.IsEmpty)
            {
                throw new InvalidOperationException(CellAddressShouldNotBeEmptyMessage);
            }

            // Null when the Excel column has no column id.
            ColumnId columnId = GetColumnId(cellAddress.Column);
            if (columnId == null)
            {
                return null;
            }
            return GetCellValueId(cellAddress.Row, columnId);
        }

        public override string GetCellValueId(int row, ColumnId columnId)
        {
            AccountTreeNode node = xlRowToAcctRow(row);
            if (node == null)
            {
                return null;
            }
            if (columnId == null)
            {
                return null;
            }
            // Pending edits win over the grid: the most recent change for this account that has an
            // entry for the column supplies its New value. Otherwise the "plan" column uses the
            // node's plan id when set, and any other column uses the grid cell's ValueId.
            RowChanges changeRow = ChangeList.FindRow(node.acctId);
            if (changeRow != null)
            {
                CellChangeValue cellChangeValue = null;
                // The Where predicate fills cellChangeValue for the change it accepts, and the
                // loop returns on that first match, so the value belongs to the newest matching
                // change.
                foreach (Change change in changeRow.Changes.Reverse<Change>().Where(c => c.DriversAndDimensions?.TryGetValue(columnId.Value, out cellChangeValue) == true))
                {
                    return cellChangeValue.New;
                }
            }
            if (columnId.Value.Equals("plan", StringComparison.Ordinal) && !String.IsNullOrEmpty(node.PlanId))
            {
                return node.PlanId;
            }
            GridCell cell = GetGridCell(node.acctId, columnId);
            if (cell == null)
            {
                return null;
            }
            return cell.ValueId;
        }
        public override string GetLevelId(CellAddress cellAddress)
        {
            if (cellAddress.IsEmpty)
            {
                throw new InvalidOperationException(CellAddressShouldNotBeEmptyMessage);
            }

            APSheetType sheetType = this.PlanningSheetType;

            // Cube and modeled sheets try their own lookup first; if it gives nothing, or for
            // other sheet types, the code falls through to the row-based rules below.
            switch (sheetType)
            {
                case APSheetType.CUBE_RES:
                    var levelCubeVal = GetLevelIdForCubeSheet(cellAddress);
                    if (!string.IsNullOrEmpty(levelCubeVal))
                    {
                        return levelCubeVal;
                    }
                    break;
                case APSheetType.MODELED:
                    var levelId = GetLevelIdForModeledSheet(cellAddress);
                    if (!string.IsNullOrEmpty(levelId))
                    {
                        return levelId;
                    }
                    break;
            }

            // Sometimes in the case where there is not a valid plan specified by default
            // the row information contains the name of the level id
            AccountTreeNode accountRow = xlRowToAcctRow(cellAddress.Row);
            // A row with a plan name yields its tree level number as text.
            if (!String.IsNullOrEmpty(accountRow.PlanName))
            {
                return accountRow.level.ToString(CultureInfo.InvariantCulture);
            }

            // In any mode other than account view the selected level id is returned; in account
            // view the row's own level id is used.
            if (ViewByMode != ViewMode.ACCOUNT)   // If view by level
            {
                return SelectedLevelId;
            }
            return GetRowLevelId(cellAddress.Row);
        }

        public override ElvaVio.Planning.Client.Level SelectedLevel
        {
            get
            {
                // Falls back to the level id stored in the sheet model when the selected level id
                // is not a known level.
                ElvaVio.Planning.Client.Level level = GetLevelById(SelectedLevelId);
                if (level == null)
                {
                    level = GetLevelById(SheetModel?.LevelId);
                }
                return level;
            }
        }

        public bool ConfirmSubmitIfBadFormulas()
        {
            // True when there are no formula cells in the data range.
            Excel.Range formulaCells = ExcelAddinUtilities.FormulaCellsInDataRange(this.m_Sheet);
            if (formulaCells == null) { return true; }

            foreach (Excel.Range cell in formulaCells)
            {
                ExcelPlanningCell xlPlanningCell = new ExcelPlanningCell(cell);
                // The first invalid formula or cell with invalid planning data stops the scan and
                // asks once; Yes returns true and No returns false.
                if (xlPlanningCell.invFormula || !ValidatePlanningData(xlPlanningCell, false))
                {
                    return ApplicationMessageBox.Show(Strings.ConfirmSubmitIfBadFormulas, MessageBoxButtons.YesNo) == DialogResult.Yes;
                }
            }

            return true;
        }

        public bool ValidatePlanningData(PlanningCell planningCell, bool displayMessage)
        {
            // The cell's data is checked against the dimension values it may hold, and the
            // displayMessage flag is passed through.
            return ContainsValidPlanningData(planningCell, GetValidDimensionValuesForCell(planningCell), displayMessage);
        }
        public IEnumerable<DimensionValue> GetValidDimensionValuesForCell(PlanningCell planningCell)
        {
            if (planningCell == null)
            {
                // A null cell gives an empty list instead of throwing.
                return Enumerable.Empty<DimensionValue>();
            }
            return GetDimensionValueListIfWritable(planningCell);
        }

        public override RowSplitHelper GetRowSplitHelper(int row, bool handleFormulas)
        {
            // The helper covers the columns from FirstColumn to LastColumn of the given row.
            return new AccountSplit.ExcelRowSplitHelper(this, row, handleFormulas, FirstColumn, LastColumn);
        }

        public void SaveFilteredDimensions()
        {
            // The whole lookup is written as JSON into a custom XML part whose id is stored in the
            // sheet's custom property, and the grid is then serialized again with LevelId, which
            // unlike saveGrid has no "-1" fallback.
            var customXmlPart = ExcelAddinUtilities.AddCustomXmlPartWithJson(thisAddin, filteredDimensionsLookup);
            CustomProperties.bExcelCustProp_Replace(m_Sheet, FilteredDimensionLookupKey, customXmlPart.Id);
            ExcelAddinUtilities.serializeGrid(thisAddin, this.SheetModel, m_Sheet, this.LevelId);
        }

        public void LoadFilteredDimensions()
        {
            // Reads the part id from the custom property and finds the part in the active or
            // active protected workbook; with no workbook or no matching part nothing is loaded.
            var customPropertyValue = CustomProperties.ExcelCustProp_Get(m_Sheet, FilteredDimensionLookupKey);
            var wb = thisAddin.ActiveOrActiveProtectedWorkbook;
            if (wb == null) { return; }
            var lookupCustomXmlPart = wb.CustomXMLParts.SelectByID(customPropertyValue);
            if (lookupCustomXmlPart == null)
            {
                return;
            }
            var unparsedXml = lookupCustomXmlPart.XML;
            // The JSON sits in a CDATA section of the part's XML and is cut out before parsing.
            var serializedFilteredDimensions = Utilities.carveCDATA(unparsedXml);
            var filteredDimensions = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, HashSet<PlanningSheetCoordinate>>>(serializedFilteredDimensions);
            if (filteredDimensions != null)
            {
                foreach (KeyValuePair<string, HashSet<PlanningSheetCoordinate>> pair in filteredDimensions)
                {
                    // Don't overwrite any keys by accident.  The serialized
                    // data should have had all the needed data anyway.
                    if (!filteredDimensionsLookup.ContainsKey(pair.Key))
                    {
                        filteredDimensionsLookup.Add(pair.Key, pair.Value);
                    }
                }
            }
        }

        public void AddFilteredDimensionLookup(string key, PlanningSheetCoordinate planningSheetCoordinate)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Pleaes provide a key to add", nameof(key));
            }
            if (planningSheetCoordinate == null)
            {
                throw new ArgumentNullException(nameof(planningSheetCoordinate), "Please provide a coordinate to map to the key.");
            }

            // The coordinate is first removed from every key, so moving it from key "A" to key "B"
            // leaves it only under "B"; the set under "A" stays in the lookup even if it becomes
            // empty.
            RemoveFromFilteredDimensionLookup(planningSheetCoordinate);

            if (filteredDimensionsLookup.ContainsKey(key))
            {
                filteredDimensionsLookup[key].Add(planningSheetCoordinate);
            }
            else
            {
                filteredDimensionsLookup.Add(key, new HashSet<PlanningSheetCoordinate>() { planningSheetCoordinate });
            }
        }

        public void RemoveFromFilteredDimensionLookup(PlanningSheetCoordinate planningSheetCoordinate)
        {
            if (planningSheetCoordinate == null)
            {
                throw new ArgumentNullException(nameof(planningSheetCoordinate));
            }

            // Keys whose sets become empty are kept.
            foreach (KeyValuePair<String, HashSet<PlanningSheetCoordinate>> entry in filteredDimensionsLookup)
            {
                entry.Value.Remove(planningSheetCoordinate);
            }
        }

        public void RemoveFromFilteredDimensionLookup(PlanningCell planningCell)
        {
            if (planningCell == null)
            {
                throw new ArgumentNullException(nameof(planningCell));
            }

            // The cell address is turned into a planning coordinate using the current session
            // before removal.
            var planningSheetCoordinate = GetPlanningSheetCoordinate(SessionInformation, planningCell.CellAddress);

            RemoveFromFilteredDimensionLookup(planningSheetCoordinate);
        }

        public bool TryGetFilteredDimensionLookup(string key, out HashSet<PlanningSheetCoordinate> existingCoordinates)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Please provide a key to update.", nameof(key));
            }

            // The set returned is the stored one, so changes made to it change the lookup.
            return filteredDimensionsLookup.TryGetValue(key, out existingCoordinates);
        }

        public override bool IsSessionActive()
        {
            return thisAddin.IsOnlineSessionOK();
        }

        private void UpdateLockInfo(IEnumerable<DacLockInfo> dacLockInfo)
        {
            if (dacLockInfo == null)
            {
                throw new ArgumentNullException(nameof(dacLockInfo));
            }

            // For each row from the server, locks are applied before unlocks, so a column listed
            // in both ends up unlocked. A timespan locks or unlocks from its first column to the
            // end of the row. Unknown rows are logged and skipped; known rows are post-processed,
            // merged into rowLockInfoCollection, and the collection is saved once after the loop.
            foreach (var rowLockInfo in dacLockInfo)
            {
                AccountTreeNode accountTreeNode = this.AccountTree.lookupNodeByAid(rowLockInfo.RowId);
                if (accountTreeNode == null)
                {
                    Logger.WriteError("DacLockInfo included an account with id = " + rowLockInfo.RowId + ", which couldn't be found in the model.");
                    continue;
                }
                foreach (string lockedColumn in rowLockInfo.LockedColumns.SplitColumnsIds)
                {
                    SetColumnLock(lockedColumn, accountTreeNode, isLocked: true);
                }
                if (!String.IsNullOrEmpty(rowLockInfo.LockedColumns.Timespan))
                {
                    SetTimespanColumnsLocked(rowLockInfo.LockedColumns.Timespan, accountTreeNode, isLocked: true);
                }

                foreach (string unlockedColumn in rowLockInfo.UnlockedColumns.SplitColumnsIds)
                {
                    SetColumnLock(unlockedColumn, accountTreeNode, isLocked: false);
                }
                if (!String.IsNullOrEmpty(rowLockInfo.UnlockedColumns.Timespan))
                {
                    SetTimespanColumnsLocked(rowLockInfo.UnlockedColumns.Timespan, accountTreeNode, isLocked: false);
                }

                this.PostProcessRow(accountTreeNode);

                if (this.rowLockInfoCollection == null)
                {
                    this.rowLockInfoCollection = new RowLockInfo();
                }
                this.rowLockInfoCollection.Update(rowLockInfo);
            };
            SaveRowLockInfo();
        }

        private void SaveRowLockInfo()
        {
            // Nothing is written when the collection is null or empty.
            if (rowLockInfoCollection?.IsEmpty == false)
            {
                ExcelAddinUtilities.SerializeToCustomXML(m_Sheet.Application, m_Sheet, rowLockInfoCollection, DacLockInfoCollectionKey);
            }
        }

        private void ClearRowLockInfo()
        {
            rowLockInfoCollection?.Clear();
            ExcelAddinUtilities.DeleteCustomXmlPart(m_Sheet, DacLockInfoCollectionKey);
        }

        private void LoadDacLockInfoCollection(RowLockInfo dacLockInfoCollection)
        {
            // Replays stored lock info in the same lock-then-unlock order as UpdateLockInfo, but
            // an unknown row throws instead of being skipped, and rows are neither post-processed
            // nor saved.
            foreach (var rowLockInfo in dacLockInfoCollection.DacLockRows)
            {
                AccountTreeNode accountTreeNode = accountRows.lookupNodeByAid(rowLockInfo.RowId);
                if (accountTreeNode == null)
                {
                    throw new ArgumentException("No account row could be find for account with id = " + rowLockInfo.RowId);
                }

                foreach (var lockedColumnId in rowLockInfo.LockedColumnIds)
                {
                    SetColumnLock(lockedColumnId, accountTreeNode, isLocked: true);
                }
                if (!String.IsNullOrEmpty(rowLockInfo.LockedTimespan))
                {
                    SetTimespanColumnsLocked(rowLockInfo.LockedTimespan, accountTreeNode, isLocked: true);
                }

                foreach (var unlockedColumnId in rowLockInfo.UnlockedColumnIds)
                {
                    SetColumnLock(unlockedColumnId, accountTreeNode, isLocked: false);
                }
                if (!String.IsNullOrEmpty(rowLockInfo.UnlockedTimespan))
                {
                    SetTimespanColumnsLocked(rowLockInfo.UnlockedTimespan, accountTreeNode, isLocked: false);
                }
            };
        }

        private void SetColumnLock(string columnId, AccountTreeNode accountTreeNode, bool isLocked)
        {
            // The Excel column maps to dataRow index xlColumn - 1, so column 4 becomes dataRow[3];
            // unknown columns are ignored.
            int xlColumn = grid.GetExcelColumnIndex(new ColumnId(columnId), FirstColumn);
            if (xlColumn == InvalidColumnIndex)
            {
                return;
            }

            // Whether a newly created grid cell can be split comes from the sheet column
            // definition, defaulting to false when the column is not listed.
            bool canSplit = false;
            if (grid.sheetColumns.TryGetValue(columnId, out ColumnItem gridColumn))
            {
                canSplit = gridColumn.CanSplit;
            }
            LockGridCell(accountTreeNode, xlColumn - 1, canSplit, isLocked);
        }

        /// <summary>
        /// Sets locked status of all columns including and after the specified columnId.
        /// </summary>
        /// <param name="firstTimespanColumnId"></param>
        /// <param name="accountTreeNode"></param>
        /// <param name="isLocked"></param>
        private void SetTimespanColumnsLocked(string firstTimespanColumnId, AccountTreeNode accountTreeNode, bool isLocked)
        {
            // When the given id is not on the sheet, the first TIMESPAN, INPUT or CHECKBOX header
            // is used instead; if that also fails nothing changes.
            int xlColumn = grid.GetExcelColumnIndex(new ColumnId(firstTimespanColumnId), FirstColumn);
            if (xlColumn == InvalidColumnIndex)
            {
                string firstColumnId = GetFirstTimeSpanColumnId();
                xlColumn = grid.GetExcelColumnIndex(new ColumnId(firstColumnId), FirstColumn);
                if (xlColumn == InvalidColumnIndex) { return; }
            }

            // Split capability for all these cells comes from the first InputGrid column, or false
            // when there is none.
            var canSplit = grid.sheetColumns.Values.OfType<InputGrid>().FirstOrDefault()?.CanSplit ?? false;

            int offset = xlColumn - 1;
            // Every cell from the first timespan column to the end of the row's data is set, e.g.
            // starting at Excel column 5 covers dataRow[4] onward.
            for (int i = offset; i < accountTreeNode.dataRow.Length; i++)
            {
                LockGridCell(accountTreeNode, i, canSplit, isLocked);
            }
        }

        private void LockGridCell(AccountTreeNode accountTreeNode, int gridCellIndex, bool canSplit, bool isLocked)
        {
            // Existing cells get the new lock state unless they are shadow cells; a missing cell
            // is created only when locking, so unlocking an absent cell does nothing.
            GridCell cell = accountTreeNode.dataRow[gridCellIndex];
            if (cell != null)
            {
                // IsShadow is not supported by the clients.
                if (!cell.IsShadow)
                {
                    cell.isLocked = isLocked;
                }
            }
            else if (isLocked == true)
            {
                // The grid index is zero-based and the header lookup takes the Excel column, hence
                // the + 1; the header decides the new cell's style class.
                Header header = GetGridCellHeader(gridCellIndex + 1);
                accountTreeNode.dataRow[gridCellIndex] = new GridCell(gridCellIndex,
                    GetCellStyleClass(header), value: null, fmlaIndx: null, nteNdx: null, splitable: canSplit) { isLocked = isLocked };
            }
        }

        private string GetFirstTimeSpanColumnId()
        {
            // Null when no header has one of these three types.
            return grid.header.Find(h => h.type == SheetBeans.Header.ColType.TIMESPAN || h.type == SheetBeans.Header.ColType.INPUT || h.type == SheetBeans.Header.ColType.CHECKBOX)?.id;
        }

        private static string GetCellStyleClass(Header header)
        {
            // Precedence is comparison-version header first, then non-editable header, then
            // check-box header; any other header, or no header, gives an empty class.
            if (header == null)
            {
                return string.Empty;
            }

            if (header.ComparisonVersion != null)
            {
                return "c_shd";
            }
            if (!header.isEditable)
            {
                return "c_lck";
            }
            if (header.type == ColType.CHECKBOX)
            {
                return "c_rlp";
            }

            return string.Empty;
        }
    }
}
