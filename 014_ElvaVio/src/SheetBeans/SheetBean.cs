/*
 * Builds an in-memory model of a planning sheet from two server responses, one describing the
 * sheet structure and one carrying its data, and then answers column and cell lookups against that
 * model. Load deserializes or receives both responses and runs three steps in a fixed order.
 * loadMetaData copies the grid metadata and the column id/name maps. LoadHeader maps sheet columns
 * to ids and builds the header list with its visible-column indexes. LoadData reads column ids,
 * formulas, notes and account rows into a tree. Each step reads dictionaries filled by the steps
 * before it, so the order cannot change. Once loaded, the public Get methods translate between
 * spreadsheet column numbers, visible positions, header indexes, column ids and time slots through
 * those shared dictionaries.
 */
namespace SheetBeans
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.Client.ExcelPlanning;
    using Newtonsoft.Json;
    using Version = ElvaVio.Planning.Client.Version;
    using Dimension = ElvaVio.Planning.Client.ExcelPlanning.Dimension;
    using DimensionValue = ElvaVio.Planning.Client.ExcelPlanning.DimensionValue;

    /// <summary>
    /// Instances come from the static Load methods, which use the private constructor so that
    /// SheetType, LevelId and the sheet column maps are set before loading starts.
    /// </summary>
    public class SheetBean
    {
        public const string GridModelKey = "GRID_MODEL_V1";

        public const string GridXmlSKey = "GRID_XML_S_KEY";

        public const string GridXmlDKey = "GRID_XML_D_KEY";

        public const string SheetTypeKey = "SHEET_TYPE_KEY";

        public const string LevelIdKey = "LEVEL_ID_KEY";

        public const string PlanCurrencyDriverType = "plan-currency";

        public const string FilteredDimensionKey = "FILTERED_DIM_KEY";

        /// <summary>
        /// Suffix that marks a header entry as a contra flag. In LoadHeader a key such as
        /// "c12isContraColumn" marks view column "c12" as contra, and the flag entry itself never
        /// becomes a header.
        /// </summary>
        public const string CONTRACOLUMNSUFFIX = "isContraColumn";

        /// <summary>
        /// Column names starting with "b" in any case count as balance columns and become
        /// initialBalance headers.
        /// </summary>
        private const string BalanceColumnNamePrefix = "b";

        /// <summary>
        /// Column names starting with "h" in any case are header columns.
        /// getExcelColumnNumberFromColName also strips every "h" from such a name to get its
        /// number.
        /// </summary>
        private const string HeaderColumnNamePrefix = "h";

        /// <summary>
        /// Prefix of the data index for drivers and for the plan currency column, followed by the
        /// invariant-culture id, e.g. "dr7". CreateColumnHeader treats metadata ids with this
        /// prefix as driver columns.
        /// </summary>
        private const string DriverIdPrefix = "dr";

        /// <summary>
        /// Prefix for dimension data indexes: dimension 5 becomes "dim5".
        /// </summary>
        public const string DimensionIdPrefix = "dim";

        /// <summary>
        /// Data index and metadata id of the assignable plan column; it has no numeric suffix.
        /// </summary>
        public const string PlanHeaderName = "plan";

        /// <summary>
        /// Prefix for initial value column data indexes, e.g. "iv3".
        /// </summary>
        private const string IntitialValueIdPrefix = "iv";

        /// <summary>
        /// Name of the first header column. ReadTree takes each row's node title from this header,
        /// and CreateColumnHeader keeps it numeric when it carries the plan id.
        /// </summary>
        private const string FirstHeaderName = "h0";

        /// <summary>
        /// Taken from the data sheet in loadMetaData. CreateColumnHeader reads the comparison
        /// versions for shadow version columns from it, so loadMetaData has to run before any
        /// header is created.
        /// </summary>
        private ViewState viewState;

        /// <summary>
        /// Built on the first read of AbsoluteIndexToMetadata by keying the gridMeta values by
        /// their AbsoluteIndex. ToDictionary throws if two values share an index, and the Lazy is
        /// created with thread safety off.
        /// </summary>
        private Lazy<Dictionary<int, ColMeta>> absoluteIndexToMetadata;

        private readonly APSheetType sheetType;

        private readonly string levelId;

        /// <summary>
        /// Spreadsheet column of the plan currency, -1 until a PlanCurrency column is met. An input
        /// grid that would land on the same column is moved one column right.
        /// </summary>
        private int planCurrencyColumn = -1;

        /// <summary>
        /// View column name mapped to its 1-based position among all view columns, including those
        /// later skipped for lacking header text. HeadersIndexOffset and GetHeaderIndex read it.
        /// </summary>
        private Dictionary<string, int> headerIndexByName = new Dictionary<string, int>();

        /// <summary>
        /// Header name mapped to its 0-based position among the visible headers only. Hidden
        /// columns get no entry, so lookups for them return -1.
        /// </summary>
        private Dictionary<string, int> visibleColumnByHeaderName = new Dictionary<string, int>();

        /// <summary>
        /// 0-based visible position mapped to the 0-based index of the same column in header. With
        /// headers A visible, B hidden and C visible, this holds 0→0 and 1→2.
        /// </summary>
        private Dictionary<int, int> headerIndexByVisibleColumn = new Dictionary<int, int>();

        /// <summary>
        /// Set from the last InputGrid with a nonzero id. Every non-header cell of every row uses
        /// it as its CanSplit value.
        /// </summary>
        private bool isInputGridSplittable;

        /// <summary>
        /// Seeded by Load and changed by AddFilteredDimension, which replaces any existing entry
        /// for a key.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<DimensionValue>> filteredDimensions =
            new Dictionary<string, IEnumerable<DimensionValue>>();

        /// <summary>
        /// Headers in the order of the view columns that have header text, excluding "sprk".
        /// ReadCells walks this list to build each row's cells.
        /// </summary>
        public List<Header> header { get; } = new List<Header>();

        /// <summary>
        /// Column metadata keyed by grid column name, copied by loadMetaData from the data sheet.
        /// Most lookups below go through it.
        /// </summary>
        public Dictionary<string, ColMeta> gridMeta
        {
            get;
            private set;
        }

        public Dictionary<int, ColMeta> AbsoluteIndexToMetadata
        {
            get
            {
                return this.absoluteIndexToMetadata?.Value;
            }
        }

        /// <summary>
        /// Maps a column id to its column name. getExcelColumnNumberFromColName and
        /// GetExcelColumnIndex read it.
        /// </summary>
        public Dictionary<string, string> colIdToName { get; private set; }

        /// <summary>
        /// Reverse of colIdToName. ToDictionary throws if two ids share a name.
        /// </summary>
        public Dictionary<string, string> nameToColId { get; private set; }

        public Dictionary<int, Dimension> dimensions { get; private set; }

        public Dictionary<string, ColumnItem> sheetColumns { get; private set; }

        /// <summary>
        /// Data index mapped to a spreadsheet column number. LoadHeader adds the sheet columns
        /// first, then LoadData appends the grid column ids after them.
        /// </summary>
        public Dictionary<string, int> sheetColumnsById { get; private set; }

        public Dictionary<string, ColumnItem> dimsAndDrivers { get; private set; }

        /// <summary>
        /// Account id mapped to whether it is entered by delta. For actuals versions the flag comes
        /// from IsActualsByDelta, and from IsPlanByDelta otherwise.
        /// </summary>
        public Dictionary<string, bool> cumulativeAccounts { get; private set; }

        public IReadOnlyDictionary<string, IEnumerable<DimensionValue>> FilteredDimensions
        {
            get
            {
                return this.filteredDimensions;
            }
        }

        /// <summary>
        /// Grid column ids in data order. A column's position here picks its value out of each
        /// row's value string.
        /// </summary>
        public string[] colIDs { get; private set; }

        /// <summary>
        /// Position of each entry of colIDs, so a column id finds its field without a scan.
        /// </summary>
        public Dictionary<string, int> colIDsIndex { get; private set; }

        public virtual Dictionary<string, string> formulas { get; private set; }

        public Dictionary<string, string> cellNotes { get; private set; }

        public string currency { get; private set; }

        public string InputAccountId { get; private set; }

        public string currencyDesc { get; private set; }

        /// <summary>
        /// Number of cells per row: one per header, less one for the leading header column on
        /// sheets that have one.
        /// </summary>
        public int Columns { get; private set; }

        public int balances { get; private set; }

        public int headers { get; private set; }

        /// <summary>
        /// 0 when the data sheet gives no start time slot.
        /// </summary>
        public int startTimeslot { get; private set; }

        public int VisibleHeaderCount
        {
            get
            {
                return this.visibleColumnByHeaderName.Count;
            }
        }

        public ExcelPlanningResponse LoadSheetStructureResponse { get; private set; }

        public bool planHasChildren { get; private set; }

        public bool allowEditsInRollupMode { get; private set; }

        public bool isEditable { get; set; }

        public bool HasComparisonVersionColumns { get; private set; }

        public bool CanAddCellNotes { get; set; }

        public bool isSplitable { get; set; }

        public string userId { get; private set; }

        public ExcelPlanningResponse LoadSheetDataResponse { get; private set; }

        /// <summary>
        /// 0 when the structure sheet has no column section.
        /// </summary>
        public int numFrozen { get; private set; }

        /// <summary>
        /// True when any metadata key starts with "c" or "C"; false before metadata is loaded.
        /// </summary>
        public bool HasTimeColumns
        {
            get
            {
                var meta = this.gridMeta;
                if (meta == null)
                {
                    return false;
                }

                return meta.Keys.Any(c => c.StartsWith("c", StringComparison.CurrentCultureIgnoreCase));
            }
        }

        public APSheetType SheetType
        {
            get
            {
                return this.sheetType;
            }
        }

        /// <summary>
        /// Every sheet type except Modeled carries a leading header column. ReadCells skips
        /// header[0] for these sheets, and LoadHeader drops it from Columns.
        /// </summary>
        public bool HasHeaderColumn
        {
            get
            {
                return this.SheetType != APSheetType.Modeled;
            }
        }

        public bool IsDisableAddRowPerDac { get; private set; }

        public string LevelId
        {
            get
            {
                return this.levelId;
            }
        }

        /// <summary>
        /// Number of headers that are not grid columns, minus one: the header count, less the
        /// colIDsIndex keys that also name a view column, less one. With 5 headers of which 3 are
        /// grid columns, the offset is 1. A new Lazy is made on each read, so the value follows the
        /// current state.
        /// </summary>
        private Lazy<int> HeadersIndexOffset
        {
            get
            {
                return new Lazy<int>(
                    () => { return this.header.Count - this.colIDsIndex.Count(c => this.headerIndexByName.ContainsKey(c.Key)) - 1; });
            }
        }

        /// <summary>
        /// Used by Load. It alone sets the sheet type and level id and creates the two sheet column
        /// maps, which LoadHeader and LoadData add to.
        /// </summary>
        private SheetBean(APSheetType sheetType, string levelId)
        {
            this.sheetType = sheetType;
            this.levelId = levelId;
            this.sheetColumnsById = new Dictionary<string, int>();
            this.sheetColumns = new Dictionary<string, ColumnItem>();
        }

        /// <summary>
        /// Leaves SheetType at its default and LevelId null. gridMeta, sheetColumns,
        /// sheetColumnsById and the other loaded properties stay unset; only the field-initialized
        /// header list and maps exist.
        /// </summary>
        public SheetBean()
        {
        }

        /// <summary>
        /// Deserializes both XML payloads with one serializer for ExcelPlanningResponse, reads the
        /// filtered dimensions from JSON, then hands off to the object overload. A payload that
        /// deserializes to another type becomes null there and raises ArgumentNullException.
        /// </summary>
        public static SheetBean Load(
            string xmlS,
            string xmlD,
            APSheetType sheetType,
            string levelId,
            Version version,
            string filteredDimensionJson,
            out string message,
            out AccountTree accountRows)
        {
            var ser = new XmlSerializer(typeof(ExcelPlanningResponse));
            ExcelPlanningResponse excelPlanningResponseD;
            using (var readerD = new StringReader(xmlD))
            {
                excelPlanningResponseD = ser.Deserialize(readerD) as ExcelPlanningResponse;
            }

            ExcelPlanningResponse excelPlanningResponseS;
            using (var readerS = new StringReader(xmlS))
            {
                excelPlanningResponseS = ser.Deserialize(readerS) as ExcelPlanningResponse;
            }

            // Objects are read with reference preservation, so $id and $ref markers are resolved,
            // and default values are skipped.
            var filteredDimension =
                JsonConvert.DeserializeObject<Dictionary<string, IEnumerable<DimensionValue>>>(
                    filteredDimensionJson,
                    new JsonSerializerSettings
                        {
                            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                            DefaultValueHandling = DefaultValueHandling.Ignore
                        });

            return Load(excelPlanningResponseS, excelPlanningResponseD, sheetType, levelId, version, filteredDimension, out message, out accountRows);
        }

        /// <summary>
        /// Returns null, with message left empty, when the grid has no view columns. Returns null
        /// with LoadHeader's message when header loading fails. accountRows is null on every null
        /// return.
        /// </summary>
        public static SheetBean Load(
            ExcelPlanningResponse loadSheetStructureResponse,
            ExcelPlanningResponse loadSheetDataResponse,
            APSheetType sheetType,
            string levelId,
            Version version,
            IDictionary<string, IEnumerable<DimensionValue>> filteredDimensions,
            out string message,
            out AccountTree accountRows)
        {
            if (loadSheetStructureResponse == null)
            {
                throw new ArgumentNullException("loadSheetStructureResponse");
            }

            if (loadSheetDataResponse == null)
            {
                throw new ArgumentNullException("loadSheetDataResponse");
            }

            if (loadSheetStructureResponse.Sheet == null)
            {
                throw new ArgumentException("Sheet missing from structure response");
            }

            if (loadSheetDataResponse.Sheet == null)
            {
                throw new ArgumentException("Sheet missing from data response");
            }

            // Cleared first so every early return leaves the out value null.
            accountRows = null;
            var sb = new SheetBean(sheetType, levelId)
            {
                LoadSheetStructureResponse = loadSheetStructureResponse,
                LoadSheetDataResponse = loadSheetDataResponse
            };

            // Keys already present are not overwritten, so the first value seen for a key is kept.
            if (filteredDimensions != null)
            {
                foreach (var filteredDimensionItem in filteredDimensions)
                {
                    if (!sb.filteredDimensions.ContainsKey(filteredDimensionItem.Key))
                    {
                        sb.filteredDimensions.Add(filteredDimensionItem.Key, filteredDimensionItem.Value);
                    }
                }
            }

            message = string.Empty;
            var viewColumns = GetViewColumns(loadSheetStructureResponse.Sheet.PlanningSheetGrid);
            if (viewColumns.IsNullOrEmpty())
            {
                return null;
            }

            // loadMetaData must run first because LoadHeader reads the colIdToName and gridMeta it
            // fills. The || stops at the first failure, and LoadData is reached only when both
            // steps succeed.
            if (!sb.loadMetaData(loadSheetDataResponse.Sheet)
                || !sb.LoadHeader(loadSheetStructureResponse.Sheet, viewColumns, out message))
            {
                return null;
            }

            // LoadData needs the headers, the column count and the nameToColId map produced above.
            accountRows = sb.LoadData(loadSheetDataResponse.Sheet, version);
            if (accountRows != null)
            {
                return sb;
            }

            return null;
        }

        /// <summary>
        /// Left columns come first, then the main columns, and either list may be null. The "rn"
        /// column, matched case-sensitively, is removed. The result is a lazy query, so each
        /// enumeration reads both lists again.
        /// </summary>
        private static IEnumerable<ViewColumn> GetViewColumns(PlanningSheetGrid sheetGrid)
        {
            IEnumerable<ViewColumn> viewColumns;
            if (sheetGrid.LeftColumns != null)
            {
                viewColumns = sheetGrid.Columns != null
                                  ? sheetGrid.LeftColumns.Concat(sheetGrid.Columns)
                                  : sheetGrid.LeftColumns;
            }
            else
            {
                viewColumns = sheetGrid.Columns;
            }

            // Null only when both lists are null; Load treats that like an empty result.
            if (viewColumns == null)
            {
                return null;
            }

            return viewColumns.Where(c => !c.Name.Equals("rn", StringComparison.Ordinal));
        }

        /// <summary>
        /// Turns a column id into a 1-based spreadsheet column by removing every "h" from its
        /// mapped name and adding one, so an id mapped to "h3" yields 4. Returns -1 when the id has
        /// no name, which LoadHeader reports as an unmatched column.
        /// </summary>
        private int getExcelColumnNumberFromColName(string colName)
        {
            var ret = -1;
            string name = null;
            if (this.colIdToName.TryGetValue(colName, out name))
            {
                name = name.Replace("h", string.Empty);
                ret = ParsingHelper.Parse<int>(name);
                ret++;
            }

            return ret;
        }

        /// <summary>
        /// Runs in two passes. The first maps each sheet column to a data index such as "dim5",
        /// "dr7", "ig2", "plan" or "iv3" and to its spreadsheet column, filling sheetColumns,
        /// sheetColumnsById, dimsAndDrivers and dimensions. The second builds the header list from
        /// view columns that have header text, counting columns, balances and header columns and
        /// recording visible positions. It returns false with a message for a currency-tagged split
        /// dimension on a standard sheet or for an unmatched column. It returns false without a
        /// message when the grid has no headers.
        /// </summary>
        private bool LoadHeader(PlanningSheet structureSheet, IEnumerable<ViewColumn> viewColumns, out string message)
        {
            var valid = true;
            this.isSplitable = false;
            message = string.Empty;

            this.numFrozen = structureSheet.SheetColumns?.NumberFrozen ?? 0;
            this.isEditable = structureSheet.Editable;
            this.CanAddCellNotes = structureSheet.CanAddCellNotes;
            this.allowEditsInRollupMode = structureSheet.AllowEditsInRollupMode;
            this.planHasChildren = structureSheet.PlanHasChildren;
            var sheetColumns = structureSheet.SheetColumns?.Columns;
            if (!sheetColumns.IsNullOrEmpty())
            {
                // Spreadsheet column given to input grids. It moves up by one when it equals the
                // plan currency column.
                var inputColumn = 0;
                this.sheetColumns = new Dictionary<string, ColumnItem>();
                this.dimsAndDrivers = new Dictionary<string, ColumnItem>();
                this.dimensions = new Dictionary<int, Dimension>();

                foreach (var column in sheetColumns)
                {
                    var dataIndex = string.Empty;
                    var excelIndex = -1;

                    switch (column)
                    {
                        case Dimension dimension:
                            if (this.SheetType == APSheetType.Standard && dimension.IsCurrency)
                            {
                                // Currency tagged splits are not supported on standard sheets.
                                valid = false;
                                message = Strings.CurrencyTaggedSplitsNotSupported;
                                // This break leaves only the switch; the valid check after the
                                // switch then ends the loop.
                                break;
                            }

                            // Dictionary.Add throws if two dimensions share an id, and so do the
                            // Add calls on dimsAndDrivers for a repeated data index.
                            this.dimensions.Add(dimension.Id, dimension);
                            dataIndex = DimensionIdPrefix + dimension.Id.ToString(CultureInfo.InvariantCulture);
                            this.dimsAndDrivers.Add(dataIndex, column);
                            excelIndex = this.getExcelColumnNumberFromColName(dataIndex);
                            break;

                        case Driver driver:
                            dataIndex = DriverIdPrefix + driver.Id.ToString(CultureInfo.InvariantCulture);
                            this.dimsAndDrivers.Add(dataIndex, column);
                            excelIndex = this.getExcelColumnNumberFromColName(dataIndex);
                            break;

                        case PlanCurrency currency:
                            dataIndex = DriverIdPrefix + currency.Id.ToString(CultureInfo.InvariantCulture);
                            this.dimsAndDrivers.Add(dataIndex, column);
                            excelIndex = this.getExcelColumnNumberFromColName(dataIndex);
                            // Only input grids listed after the plan currency see this value.
                            this.planCurrencyColumn = excelIndex;
                            break;

                        case InputGrid grid:
                            // Input grids with id 0 are skipped entirely and get no sheet column
                            // entry.
                            if (grid.Id == 0)
                            {
                                continue;
                            }

                            this.isInputGridSplittable = grid.CanSplit;
                            if (inputColumn == this.planCurrencyColumn)
                            {
                                inputColumn++;
                            }

                            // Input grids are not looked up through colIdToName, so they never
                            // fail the -1 check below.
                            dataIndex = "ig" + grid.Id.ToString(CultureInfo.InvariantCulture);
                            excelIndex = inputColumn;
                            break;

                        case AssignablePlan plan:
                            if (string.IsNullOrEmpty(plan.Title))
                            {
                                continue;
                            }

                            // On non-modeled sheets, a plan that cannot be split makes the whole
                            // sheet read-only while inputColumn is still 0. The flag is reset on
                            // each load from structureSheet.Editable above.
                            if (inputColumn == 0 && !plan.CanSplit && this.SheetType != APSheetType.Modeled)
                            {
                                this.isEditable = false;
                            }

                            excelIndex = this.getExcelColumnNumberFromColName(PlanHeaderName);
                            dataIndex = PlanHeaderName;
                            this.dimsAndDrivers.Add(dataIndex, plan);
                            break;

                        case InitialValueColumn initialValue:
                            if (string.IsNullOrEmpty(initialValue.Title))
                            {
                                continue;
                            }

                            dataIndex = IntitialValueIdPrefix + initialValue.Id.ToString(CultureInfo.InvariantCulture);
                            this.dimsAndDrivers.Add(dataIndex, initialValue);
                            excelIndex = this.getExcelColumnNumberFromColName(dataIndex);
                            break;

                        // Other column kinds are ignored and never reach the maps.
                        default:
                            continue;
                    }

                    if (!valid)
                    {
                        break;
                    }

                    // The column is stored before the -1 check, so a failing column still appears
                    // in sheetColumns.
                    this.sheetColumns.Add(dataIndex, column);
                    if (column.CanSplit)
                    {
                        this.isSplitable = true;
                    }

                    // -1 means the data index has no colIdToName entry. Loading stops here with a
                    // formatted message naming it.
                    if (excelIndex == -1)
                    {
                        valid = false;
                        message = string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.CouldNotMatchColumnToHeaderName,
                            dataIndex);
                        break;
                    }

                    if (!string.IsNullOrEmpty(dataIndex))
                    {
                        this.sheetColumnsById.Add(dataIndex, excelIndex);
                    }
                }
            }

            // The header pass runs only when the first pass succeeded and the grid has headers;
            // otherwise the result is false.
            if (valid && !structureSheet.PlanningSheetGrid.Headers.IsNullOrEmpty())
            {
                // Positions are 1-based over the view columns. ToDictionary throws if two view
                // columns share a name.
                this.headerIndexByName = viewColumns.Select((c, i) => new { Key = c.Name, Index = i + 1 })
                    .ToDictionary(e => e.Key, e => e.Index);

                var contraColumnNames = new HashSet<string>();
                var filteredHeader = new Dictionary<string, string>();

                // Entries ending in the contra suffix only flag their base column. Other entries
                // are kept when their key names a view column, so headers for columns outside the
                // grid are dropped.
                foreach (var headerEntry in structureSheet.PlanningSheetGrid.Headers)
                {
                    if (headerEntry.Key.EndsWith(CONTRACOLUMNSUFFIX, StringComparison.InvariantCulture))
                    {
                        // If we have an isContraColumn attribute for the column defined, add the associated column to the contra collection and move on
                        contraColumnNames.Add(headerEntry.Key.Substring(0, headerEntry.Key.Length - CONTRACOLUMNSUFFIX.Length));
                    }
                    else if (this.headerIndexByName.ContainsKey(headerEntry.Key))
                    {
                        // Only add those headers that exist in the sheet structure (and exist in the data columns)
                        filteredHeader[headerEntry.Key] = headerEntry.Value;
                        if (headerEntry.Key.EndsWith(CONTRACOLUMNSUFFIX, StringComparison.InvariantCulture))
                        {
                            contraColumnNames.Add(headerEntry.Key.Substring(0, headerEntry.Key.Length - CONTRACOLUMNSUFFIX.Length));
                        }
                    }
                }

                var visibleColumnNumber = 0;
                var headerIndex = 0;

                foreach (var column in viewColumns)
                {
                    string columnHeaderText;
                    // The "sprk" column and columns without header text produce no header and
                    // count toward nothing.
                    if (column.Name.Equals("sprk", StringComparison.OrdinalIgnoreCase)
                            || !filteredHeader.TryGetValue(column.Name, out columnHeaderText))
                    {
                        continue;
                    }

                    this.Columns++;
                    if (contraColumnNames.Contains(column.Name))
                    {
                        column.SetIsContra(true);
                    }

                    if (IsBalanceColumn(column.Name))
                    {
                        this.balances++;
                    }

                    if (IsHeaderColumn(column.Name))
                    {
                        this.headers++;

                        // Assumption: there's only ever one HeaderColumn
                        // The internal bean adds a header column to index 0 of data array automatically.
                        // If we should see more than one HeaderColumn, this logic might need adjustment, and
                        // the actual index value needs to be checked before attempted to subtract
                        if (this.HasHeaderColumn && this.headers == 1)
                        {
                            // Only decrement the columns if we have flagged we want the already defined header column in the output
                            this.Columns--;
                        }
                    }

                    var columnHeader = this.CreateColumnHeader(column, columnHeaderText);
                    // A comparison-version column flags the header added just before it as having
                    // a comparison column.
                    if (this.header.Count > 0 && columnHeader.ComparisonVersion != null)
                    {
                        this.header[this.header.Count - 1].HasComparisonColumn = true;
                        this.HasComparisonVersionColumns = true;
                    }

                    this.header.Add(columnHeader);

                    // Hidden columns should not appear for the user to interact with (auto columns sent with 'Visible=False')
                    if (!columnHeader.IsHiddenColumn)
                    {
                        // Only visible headers get a visible position, and these positions stay
                        // consecutive across hidden columns.
                        this.visibleColumnByHeaderName.Add(column.Name, visibleColumnNumber);
                        this.headerIndexByVisibleColumn.Add(visibleColumnNumber, headerIndex);
                        visibleColumnNumber++;
                    }

                    // headerIndex counts every added header, hidden or not, so it matches the
                    // position in header.
                    headerIndex++;
                }
            }
            else
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Case-insensitive ordinal prefix test; "b1" and "B1" both qualify.
        /// </summary>
        private static bool IsBalanceColumn(string columnName)
        {
            return columnName.StartsWith(BalanceColumnNamePrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any name starting with "h" or "H" qualifies, including "h0".
        /// </summary>
        private static bool IsHeaderColumn(string columnName)
        {
            return columnName.StartsWith(HeaderColumnNamePrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Chooses the column type and display format from the column's metadata, checked in this
        /// order: balance name, driver id, dimension id, plan id, stratum level above zero, initial
        /// value id, otherwise grid cell. A column without metadata stays a numeric accountorplan
        /// header. Balance columns return early, without comparison version, attribute, required or
        /// hidden flags.
        /// </summary>
        private Header CreateColumnHeader(ViewColumn column, string columnHeaderText)
        {
            Header col;

            var colType = Header.ColType.accountorplan;
            var colDisplayAs = DisplayAsType.Numeric;
            ComparisonVersion comparisonVersion = null;
            var isRequired = false;
            this.gridMeta.TryGetValue(column.Name, out var metadata);
            if (metadata != null)
            {
                if (IsBalanceColumn(column.Name))
                {
                    col = new Header(
                        Header.ColType.initialBalance,
                        DisplayAsType.Numeric,
                        column.Name,
                        columnHeaderText,
                        column.IsBoolean);
                    this.SetHeaderInfo(col, metadata, column);
                    return col;
                }

                // Drivers display as numbers unless the driver type is Text or Date.
                if (metadata.i.StartsWith(DriverIdPrefix, StringComparison.Ordinal))
                {
                    colType = Header.ColType.driver;

                    if (this.dimsAndDrivers.TryGetValue(metadata.i, out var ci)
                        && ci is Driver driver)
                    {
                        switch (driver.DriverType)
                        {
                            case DriverType.Text:
                                colDisplayAs = DisplayAsType.Text;

                                break;

                            case DriverType.Date:
                                colDisplayAs = DisplayAsType.Date;

                                break;
                        }
                    }
                }
                else if (metadata.i.StartsWith(DimensionIdPrefix, StringComparison.Ordinal))
                {
                    colType = Header.ColType.dimension;
                    colDisplayAs = DisplayAsType.Text;

                    if (this.dimsAndDrivers.TryGetValue(metadata.i, out var ci)
                        && ci is Dimension dimension)
                    {
                        isRequired = dimension.IsRequired;
                    }
                }
                else if (metadata.i.Equals(PlanHeaderName, StringComparison.Ordinal))
                {
                    colType = Header.ColType.accountorplan;
                    // Plan-id header columns other than "h0" display as text; "h0" stays numeric.
                    if (IsHeaderColumn(column.Name) && !column.Name.Equals(FirstHeaderName, StringComparison.Ordinal))
                    {
                        colDisplayAs = DisplayAsType.Text;
                    }
                }
                else if (metadata.StratumLevel > 0)
                {
                    colType = Header.ColType.timeRollup;
                }
                else if (metadata.i.StartsWith(IntitialValueIdPrefix, StringComparison.Ordinal))
                {
                    colType = Header.ColType.initialValue;
                }
                else
                {
                    colType = Header.ColType.gridCell;
                }

                if (metadata.DisplayAsType?.Equals("2", StringComparison.Ordinal) ?? false)
                {
                    // A DisplayAsType of "2" is shown as a percentage.
                    colDisplayAs = DisplayAsType.Percentage;
                }
            }

            // Shadow version columns of order 1 or 2 take that comparison version from the view
            // state. Any other order leaves it null.
            if (column.IsShadowVersion)
            {
                switch (column.ShadowVersionOrder)
                {
                    case 1:
                        comparisonVersion = this.viewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion1;
                        break;
                    case 2:
                        comparisonVersion = this.viewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion2;
                        break;
                }
            }

            col = new Header(colType, colDisplayAs, column.Name, columnHeaderText, comparisonVersion, column.IsBoolean, column.IsContra);
            this.SetHeaderInfo(col, metadata, column);

            // An attribute only when the metadata value is exactly 1; missing metadata means
            // false.
            col.IsAttribute = metadata?.AttributeValue == 1;
            col.IsRequired = isRequired;
            col.IsHiddenColumn = !column.IsVisible;

            return col;
        }

        /// <summary>
        /// Sets the id from the metadata, flags header columns as account or level, and copies the
        /// width with invariant culture. A column that cannot be edited is always marked read-only.
        /// An editable column is marked editable only when the sheet is; otherwise the header keeps
        /// the editability it was built with.
        /// </summary>
        private void SetHeaderInfo(Header columnHeader, ColMeta headerMeta, ViewColumn column)
        {
            if (headerMeta != null)
            {
                columnHeader.setId(headerMeta.i);
            }

            if (IsHeaderColumn(column.Name))
            {
                columnHeader.setIsAccountOrLevel(true);
            }

            if (column.Width.HasValue)
            {
                columnHeader.setWidth(column.Width.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (!column.CanEdit)
            {
                columnHeader.setIsEditable(false);
            }
            else
            {
                if (this.isEditable)
                {
                    columnHeader.setIsEditable(true);
                }
            }
        }

        /// <summary>
        /// Builds one row's cells in header order, skipping the leading header column on sheets
        /// that have one, so the array length equals Columns. Header columns take their text and id
        /// from the row's header entries and their split flag from the matching sheet column. Other
        /// columns take their value from the row's '@'-separated value string and the sheet-wide
        /// input grid split flag.
        /// </summary>
        private GridCell[] ReadCells(AccountInfo accountInfo, out bool hasCellNotes)
        {
            var accountInfoValue = accountInfo.Value;

            var cells = new GridCell[this.Columns];
            hasCellNotes = false;
            // Null when the row has no value string, which gives every data cell an empty value.
            var values = accountInfoValue?.Split('@');

            var idx = 0;
            for (var col = this.HasHeaderColumn ? 1 : 0; col < this.header.Count; col++)
            {
                var colHeader = this.header[col];
                var colHeaderName = colHeader.name;
                var colHeaderId = colHeader.id;
                var value = string.Empty;
                var valueId = string.Empty;
                bool canSplit;
                if (IsHeaderColumn(colHeaderName))
                {
                    if (accountInfo.Headers.TryGetValue(colHeaderName, out var headerInfo)
                        && headerInfo != null)
                    {
                        value = headerInfo.Name;
                        valueId = headerInfo.Id;
                    }

                    ColumnItem ci = null;
                    if (colHeaderId != null)
                    {
                        this.sheetColumns.TryGetValue(colHeaderId, out ci);
                    }

                    canSplit = (ci?.CanSplit) ?? false;
                }
                else
                {
                    // Columns not found in colIDsIndex keep an empty value.
                    if (this.colIDsIndex.TryGetValue(colHeaderName, out var n))
                    {
                        // The first two '@' fields are skipped. A value string "x@y@10@20" with
                        // colIDs ["c1","c2"] gives column c2 (n = 1) the text "20".
                        var cellValue = values != null ? values[2 + n] : null;
                        if (cellValue == null)
                        {
                            cellValue = string.Empty;
                        }

                        value = cellValue;
                    }

                    canSplit = this.isInputGridSplittable;
                }

                // Without cell info, a cell has no class, formula or note and is editable.
                accountInfo.CellInfo.TryGetValue(colHeaderName, out var cellInfo);
                var classAttributes = cellInfo?.ClassAttributes ?? string.Empty;
                var isEditable = cellInfo?.IsEditable ?? true;
                var formula = cellInfo?.Formula ?? string.Empty;
                var cellNote = cellInfo?.Note ?? string.Empty;

                var gc = new GridCell(col, classAttributes, value, formula, cellNote, canSplit) { ValueId = valueId };
                // A cell is locked if either the sheet or the cell is not editable.
                if (!this.isEditable || !isEditable)
                {
                    gc.isLocked = true;
                }

                // The row is flagged once any cell reports a note index.
                if (!hasCellNotes && gc.nteNdx != null)
                {
                    hasCellNotes = true;
                }

                cells[idx++] = gc;
            }

            return cells;
        }

        /// <summary>
        /// Turns a list of accounts and their nested children into a first-child/next-sibling
        /// chain, depth first, and returns the first node of the list. ndx is shared across the
        /// whole walk, so nodes are numbered in the order they are visited, a parent before its
        /// children.
        /// </summary>
        private AccountTreeNode ReadTree(
            AccountTree tree,
            AccountTreeNode parent,
            IEnumerable<AccountInfo> accountInfoCollection,
            int depth,
            ref int ndx)
        {
            AccountTreeNode head = null;
            AccountTreeNode node = null;
            AccountTreeNode prev = null;
            foreach (var accountInfo in accountInfoCollection)
            {
                // Hidden accounts are dropped together with all their children.
                if (!accountInfo.IsVisible)
                {
                    continue;
                }

                var hasCellNote = false;
                var cells = this.ReadCells(accountInfo, out hasCellNote);
                var isEditable = accountInfo.IsEditable;
                var planName = string.Empty;
                var planValueId = string.Empty;
                // The plan header is the first accountorplan header whose id is "plan". Its entry
                // in the row's headers supplies the plan name and id.
                var planColHeader = this.header.FirstOrDefault(
                    h => (h.type == Header.ColType.accountorplan)
                         && (h.id?.Equals(PlanHeaderName, StringComparison.Ordinal) ?? false));
                if ((planColHeader != null) && accountInfo.Headers.TryGetValue(planColHeader.name, out var headerInfo)
                    && headerInfo != null)
                {
                    planName = headerInfo.Name;
                    planValueId = headerInfo.Id;
                }

                var id = accountInfo.Id;
                // A single leading underscore is removed from the account id.
                if (id.StartsWith("_", StringComparison.CurrentCulture))
                {
                    id = id.Remove(0, 1);
                }

                accountInfo.Headers.TryGetValue(FirstHeaderName, out var firstHeaderValue);
                // Arguments are evaluated left to right, so ++ndx and ndx + 1 are consecutive.
                // With ndx at 1 this node gets 2 and 3, and the next node visited gets 3 and 4.
                node = new AccountTreeNode(
                    tree,
                    parent,
                    firstHeaderValue.Name,
                    depth,
                    ++ndx,
                    ndx + 1,
                    1,
                    cells,
                    id,
                    hasCellNote,
                    isEditable,
                    planName,
                    accountInfo.CanAddSplitOnStandardSheet,
                    accountInfo.CanSplitRowOnModeledSheet,
                    accountInfo.CanDeleteSplitRowOnModeledSheet,
                    accountInfo.IsContra) { PlanId = planValueId };

                // A missing or unknown lock code counts as not locked.
                if (!Enum.TryParse(accountInfo.LockCode, out LockCode code))
                {
                    code = LockCode.NotLocked;
                }

                node.LockCode = code;

                // A display type that fails to parse becomes Invalid.
                if (!Enum.TryParse(accountInfo.DisplayAs, out DisplayAsType displayAsType))
                {
                    displayAsType = DisplayAsType.Invalid;
                }

                node.DisplayAsType = displayAsType;

                if (head == null)
                {
                    head = node;
                }

                // Children are read before the sibling link is made, so their numbers come before
                // the next sibling's.
                if (!accountInfo.Children.IsNullOrEmpty())
                {
                    node.FirstChild = this.ReadTree(tree, node, accountInfo.Children, depth + 1, ref ndx);
                }

                if (prev != null)
                {
                    prev.nexSibling = node;
                }

                prev = node;
            }

            return head;
        }

        /// <summary>
        /// Copies row-level sheet settings, indexes the grid column ids, and collects formulas,
        /// notes and cumulative account flags. It then builds the account tree under the head node
        /// supplied by AccountTree. It depends on nameToColId from loadMetaData and on
        /// sheetColumnsById, header and Columns from LoadHeader.
        /// </summary>
        private AccountTree LoadData(PlanningSheet dataSheet, Version version)
        {
            AccountTree tree = null;
            this.userId = dataSheet.UserId.ToString(CultureInfo.InvariantCulture);
            this.startTimeslot = dataSheet.StartTimeslot.HasValue ? dataSheet.StartTimeslot.Value : 0;
            this.currencyDesc = dataSheet.Currency.Description;
            this.currency = dataSheet.Currency.Code;
            this.InputAccountId = dataSheet.InputAccount?.Id.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            this.colIDs = dataSheet.PlanningSheetGrid.ColumnIds.ToArray();
            this.colIDsIndex = new Dictionary<string, int>();

            this.IsDisableAddRowPerDac = dataSheet.IsDisableAddRowPerDac;

            // Grid columns are numbered after the sheet columns already registered, so with 3
            // sheet columns colIDs[0] maps to 3. Entries missing from nameToColId get no number.
            var offset = this.sheetColumnsById.Count;
            for (var i = 0; i < this.colIDs.Length; i++)
            {
                this.colIDsIndex.Add(this.colIDs[i], i);

                if (this.nameToColId.TryGetValue(this.colIDs[i], out var n))
                {
                    this.sheetColumnsById.Add(n, i + offset);
                }
            }

            // Formula ids must be unique, because Add throws on a repeat; the same holds for cell
            // note ids below.
            this.formulas = new Dictionary<string, string>();
            if (dataSheet.PlanningSheetGrid?.Formulas != null)
            {
                foreach (var formula in dataSheet.PlanningSheetGrid.Formulas)
                {
                    this.formulas.Add(formula.Id, formula.Value);
                }
            }

            this.cellNotes = new Dictionary<string, string>();
            if (dataSheet.PlanningSheetGrid?.CellNotes != null)
            {
                foreach (var cellNote in dataSheet.PlanningSheetGrid?.CellNotes)
                {
                    this.cellNotes.Add(cellNote.Id, cellNote.Value);
                }
            }

            this.cumulativeAccounts = new Dictionary<string, bool>();
            var cumulativeAccounts = dataSheet?.CumulativeAccounts;
            if (!cumulativeAccounts.IsNullOrEmpty())
            {
                // Actuals versions take the actuals delta flag, and any other version, or a null
                // version, takes the plan delta flag. A repeated id keeps its last value.
                if (version != null && version.VersionType == VersionType.Actuals)
                {
                    foreach (var cumulativeAccount in cumulativeAccounts)
                    {
                        this.cumulativeAccounts[cumulativeAccount.Id] = cumulativeAccount.IsActualsByDelta;
                    }
                }
                else
                {
                    foreach (var cumulativeAccount in cumulativeAccounts)
                    {
                        this.cumulativeAccounts[cumulativeAccount.Id] = cumulativeAccount.IsPlanByDelta;
                    }
                }
            }

            tree = new AccountTree(this);
            // Numbering continues from the head node: the first accounts are read one level below
            // it, and ndx starts one past its index.
            var depth = tree.head.level + 1;
            var ndx = tree.head.index + 1;
            tree.head.FirstChild = this.ReadTree(tree, tree.head, dataSheet.PlanningSheetGrid.Body.AccountInfoCollection, depth, ref ndx);

            return tree;
        }

        /// <summary>
        /// Copies the data sheet's grid metadata into ColMeta values under the same keys, builds
        /// both column id/name maps, and prepares the lazy absolute index map. It sets isEditable
        /// to true, which LoadHeader then replaces with the structure sheet's setting. It returns
        /// true whenever it does not throw.
        /// </summary>
        private bool loadMetaData(PlanningSheet dataSheet)
        {
            this.isEditable = true;
            this.viewState = dataSheet.ViewState;
            this.gridMeta = dataSheet.GridMeta.ToDictionary(
                a => a.Key,
                a => new ColMeta
                         {
                             i = a.Value.Id,
                             s = a.Value.RelativeTimeslot,
                             a = a.Value.IsActuals ? 1 : 0,
                             StratumLevel = a.Value.StratumLevel,
                             AttributeValue = a.Value.AttributeValue,
                             DisplayAsType = a.Value.DisplayAsType
                         });
            this.colIdToName = dataSheet.ColIdToName.ToDictionary(a => a.Key, a => a.Value);
            this.nameToColId = this.colIdToName.ToDictionary(k => k.Value, v => v.Key);
            // Deferred so the map is built only if AbsoluteIndexToMetadata is read.
            this.absoluteIndexToMetadata = new Lazy<Dictionary<int, ColMeta>>(() => this.gridMeta.Values.ToDictionary(c => c.AbsoluteIndex), false);
            return true;
        }

        /// <summary>
        /// Converts a 1-based spreadsheet column to a position in colIDs by subtracting
        /// HeadersIndexOffset, the first column number and one. With an offset of 1, xlColumn 4 and
        /// firstColumnNumber 0, the position is 2, so colIDs[2] is looked up in gridMeta. Positions
        /// outside colIDs give null, and columns below 1 throw.
        /// </summary>
        private ColMeta GetColMeta(int xlColumn, int firstColumnNumber)
        {
            if (xlColumn < 1)
            {
                throw new ArgumentOutOfRangeException(
                    "xlColumn",
                    "cannot convert xlColumn to grid column : invalid xlColumn[" + xlColumn.ToString(CultureInfo.InvariantCulture) + "]");
            }

            xlColumn -= this.HeadersIndexOffset.Value;
            var gridColumnNum = xlColumn - firstColumnNumber - 1;
            if (gridColumnNum < 0 || gridColumnNum >= this.colIDs.Length)
            {
                return null;
            }

            var colId = this.colIDs[gridColumnNum];
            ColMeta ret = null;
            this.gridMeta.TryGetValue(colId, out ret);
            return ret;
        }

        /// <summary>
        /// Goes from the visible position to the header index, then through GetColMeta to the
        /// metadata's absolute index. Returns -1 when the visible position is unknown or no
        /// metadata matches.
        /// </summary>
        public int GetAbsoluteGridColNumber(int sheetColumnIndex, int firstColumnNumber)
        {
            // Get the absolute index by finding the header table containing the visible index, and using that
            if (!this.headerIndexByVisibleColumn.TryGetValue(sheetColumnIndex - firstColumnNumber, out var headerNdx))
            {
                return -1;
            }

            var colMeta = this.GetColMeta(headerNdx, 0);

            // This will be the correct index even if the column is hidden
            return colMeta?.AbsoluteIndex ?? -1;
        }

        /// <summary>
        /// Returns the id of the first metadata entry, in dictionary order, whose relative time
        /// slot matches. When none matches, FirstOrDefault yields an entry with a null value, and
        /// the method returns null.
        /// </summary>
        public ColumnId GetColumnIdForRelativeTimeslot(int relativeTimeslot)
        {
            var meta = this.gridMeta.FirstOrDefault(
                    m => m.Value.s == relativeTimeslot);
            if (meta.Value is null)
            {
                return null;
            }

            return new ColumnId(meta.Value.i);
        }

        /// <summary>
        /// Maps a column id to its name and then to its visible position plus firstColumn, so a
        /// visible position of 2 with firstColumn 3 gives 5. Hidden or unknown columns give -1.
        /// </summary>
        public int GetExcelColumnIndex(ColumnId columnId, int firstColumn)
        {
            if (columnId == null)
            {
                return -1;
            }

            string headerName;
            if (this.colIdToName.TryGetValue(columnId.Value, out headerName) &&
                this.visibleColumnByHeaderName.TryGetValue(headerName, out var result))
            {
                return result + firstColumn;
            }

            return -1;
        }

        /// <summary>
        /// Works like the ColumnId overload but starts from a header name; a null or empty name
        /// gives -1.
        /// </summary>
        public int GetExcelColumnIndex(string headerId, int firstColumn)
        {
            if (string.IsNullOrEmpty(headerId))
            {
                return -1;
            }

            if (this.visibleColumnByHeaderName.TryGetValue(headerId, out var result))
            {
                return result + firstColumn;
            }

            return -1;
        }

        /// <summary>
        /// Returns the 0-based visible position with no offset; -1 for hidden, unknown, null or
        /// empty names.
        /// </summary>
        public int GetVisibleColumn(string headerName)
        {
            if (string.IsNullOrEmpty(headerName))
            {
                return -1;
            }

            if (this.visibleColumnByHeaderName.TryGetValue(headerName, out var result))
            {
                return result;
            }

            return -1;
        }

        /// <summary>
        /// Returns the 1-based position among all view columns, which differs from the index in
        /// header when columns were skipped for lacking header text.
        /// </summary>
        public int GetHeaderIndex(string headerName)
        {
            if (string.IsNullOrEmpty(headerName))
            {
                return -1;
            }

            if (this.headerIndexByName.TryGetValue(headerName, out var result))
            {
                return result;
            }

            return -1;
        }

        /// <summary>
        /// Searches the metadata for an entry whose id matches and returns its relative time slot;
        /// -1 when no entry matches or its slot is null.
        /// </summary>
        public int GetRelativeTimeSlot(ColumnId absoluteTimeSlot)
        {
            var timeslot = this.gridMeta.FirstOrDefault(
                    m => m.Value.i == absoluteTimeSlot.Value).Value?.s;
            if (timeslot == null)
            {
                return -1;
            }

            return timeslot.GetValueOrDefault();
        }

        /// <summary>
        /// Columns without metadata count as stratum level 0.
        /// </summary>
        public int GetColumnStratumLevel(string columnName)
        {
            ColMeta colMeta = null;
            this.gridMeta.TryGetValue(columnName, out colMeta);
            return colMeta?.StratumLevel ?? 0;
        }

        /// <summary>
        /// Level 0 or below, unknown columns included, counts as leaf.
        /// </summary>
        public bool IsLeafStratumLevel(string columnName)
        {
            return this.GetColumnStratumLevel(columnName) <= 0;
        }

        /// <summary>
        /// Resolves the spreadsheet column to its header through the visible mapping, then looks
        /// the header name up in gridMeta. Returns null when the column has no header or no
        /// metadata.
        /// </summary>
        public virtual ColumnId GetColumnId(int xlColumn, int firstColumnNumber)
        {
            ColMeta colMeta = null;
            var gridColumnHeaderName = this.GetGridCellHeader(xlColumn, firstColumnNumber)?.name;

            if (gridColumnHeaderName != null && this.gridMeta != null)
            {
                this.gridMeta.TryGetValue(gridColumnHeaderName, out colMeta);
            }

            if (colMeta == null)
            {
                return null;
            }

            return new ColumnId(colMeta.i);
        }

        /// <summary>
        /// The cell's column is treated as a column id, mapped to a name and then to metadata; a
        /// missing entry at either step gives null.
        /// </summary>
        private ColMeta GetColMeta(Cell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            string colName;
            if (!this.colIdToName.TryGetValue(cell.Coordinate.Column, out colName))
            {
                return null;
            }

            ColMeta colMeta;
            if (!this.gridMeta.TryGetValue(colName, out colMeta))
            {
                return null;
            }

            return colMeta;
        }

        /// <summary>
        /// -1 when the cell's column has no metadata or the metadata has no time slot.
        /// </summary>
        public int GetTimeslotNumber(Cell cell)
        {
            var colMeta = this.GetColMeta(cell);

            var ret = colMeta?.s;
            if (!ret.HasValue)
            {
                return -1;
            }

            return ret.GetValueOrDefault();
        }

        public ColumnId GetColumnId(Cell cell)
        {
            var colMeta = this.GetColMeta(cell);

            if (colMeta == null)
            {
                return null;
            }

            return new ColumnId(colMeta.i);
        }

        /// <summary>
        /// Columns at or past the count of visible columns return null before the lookup. Columns
        /// left of firstColumnNumber pass that check but find no mapping, so they also return null.
        /// </summary>
        public Header GetGridCellHeader(int xlColumn, int firstColumnNumber)
        {
            if (xlColumn <= 0)
            {
                throw new ArgumentOutOfRangeException("xlColumn", "The column number must be greater than zero");
            }

            // Return null if the user is attempting to access a column that does not have a mapping to headerIndexByVisibleColumn which will 
            // cause a key not found exception to be thrown
            if ((xlColumn - firstColumnNumber) >= this.headerIndexByVisibleColumn.Count)
            {
                return null;
            }

            var headerIndex = this.GetHeaderIndexByExcelColumn(xlColumn, firstColumnNumber);
            if ((headerIndex > -1) && (headerIndex < this.header.Count))
            {
                return this.header[headerIndex];
            }

            return null;
        }

        /// <summary>
        /// -1 when the offset position has no visible column.
        /// </summary>
        public int GetHeaderIndexByExcelColumn(int visibleColumnIndex, int firstColumnNumber)
        {
            if (this.headerIndexByVisibleColumn.TryGetValue(visibleColumnIndex - firstColumnNumber, out var headerIndex))
            {
                return headerIndex;
            }

            return -1;
        }

        /// <summary>
        /// Unknown rows, and a bean whose data was never loaded, both give false.
        /// </summary>
        public bool IsPlanByDelta(string rowId)
        {
            if ((this.cumulativeAccounts == null) || !this.cumulativeAccounts.TryGetValue(rowId, out var byDelta))
            {
                return false;
            }

            return byDelta;
        }

        /// <summary>
        /// Adds a new entry or replaces an existing one; a null key throws from the dictionary.
        /// </summary>
        public void AddFilteredDimension(string key, IEnumerable<DimensionValue> dimensionValues)
        {
            if (this.filteredDimensions.ContainsKey(key))
            {
                this.filteredDimensions[key] = dimensionValues;
            }
            else
            {
                this.filteredDimensions.Add(key, dimensionValues);
            }
        }

        /// <summary>
        /// An empty key throws ArgumentNullException, the same as a null key.
        /// </summary>
        public bool ContainsFilteredDimension(string filteredDimensionKey)
        {
            if (string.IsNullOrEmpty(filteredDimensionKey))
            {
                throw new ArgumentNullException("filteredDimensionKey", "Search key is required.");
            }

            return this.filteredDimensions.ContainsKey(filteredDimensionKey);
        }

        /// <summary>
        /// Same key rule as ContainsFilteredDimension; values come out null when the key is absent.
        /// </summary>
        public bool TryGetFilteredDimension(string filteredDimensionKey, out IEnumerable<DimensionValue> filteredDimensionValues)
        {
            if (string.IsNullOrEmpty(filteredDimensionKey))
            {
                throw new ArgumentNullException("filteredDimensionKey", "Search key is required.");
            }

            return this.filteredDimensions.TryGetValue(filteredDimensionKey, out filteredDimensionValues);
        }
    }
}
