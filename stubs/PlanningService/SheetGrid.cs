// Stands in for the maker's planning service: the grid of a standard planning sheet (account rows
// by month and year columns) for one version and level, computed from the served model.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The rows, columns and values of a sheet for a version and a level.
    /// </summary>
    public sealed class SheetGrid
    {
        private const string StartOfVersion = "start-of-version";
        private const string EndOfVersion = "end-of-version";
        private const string StartOfPlan = "start-of-plan";
        private const string Next = "next";
        internal const string AccountRowPrefix = "A";
        private const string TotalRowPrefix = "T_" + AccountRowPrefix;

        private readonly ModelInstance instance;
        private readonly List<ModelNode> levels;
        private readonly string startType;
        private readonly int startValue;
        private readonly string endType;
        private readonly int endValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetGrid"/> class.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="version">The version.</param>
        /// <param name="level">The level the sheet is shown for.</param>
        /// <param name="useOnlyLevel">Whether only the level's own values count, not those of the levels below it.</param>
        /// <param name="accountId">The account the rows start at, or null for the sheet's accounts.</param>
        /// <param name="viewState">The view-state element of the call, or null.</param>
        public SheetGrid(ModelInstance instance, ModelNode sheet, ModelNode version, ModelNode level, bool useOnlyLevel, string accountId, XElement viewState)
        {
            this.instance = instance;
            this.Sheet = sheet;
            this.Version = version;
            this.Level = level;
            this.levels = useOnlyLevel ? new List<ModelNode> { level } : level.SelfAndDescendants().ToList();

            // The sheet's own start and end periods win over those of its calendar.
            XElement persistent = viewState?.Element("persistent-view-state");
            XElement calendar = persistent?.Element("time")?.Element("calendar");
            XElement start = persistent?.Element("start-period") ?? calendar?.Element("start-period");
            XElement end = persistent?.Element("end-period") ?? calendar?.Element("end-period");
            this.startType = (string)start?.Attribute("type") ?? StartOfVersion;
            this.startValue = (int?)start?.Attribute("value") ?? 0;
            this.endType = (string)end?.Attribute("type") ?? EndOfVersion;
            this.endValue = (int?)end?.Attribute("value") ?? 0;

            // Start and end count months from the version's first and last month; "next" ends the
            // given number of months after the start. Other period types keep the version's bounds.
            List<ModelPeriod> versionMonths = instance.VersionMonths(version);
            int first = versionMonths.Count == 0 ? 0 : versionMonths.First().Timeslot;
            int last = versionMonths.Count == 0 ? -1 : versionMonths.Last().Timeslot;
            if (this.startType == StartOfVersion || this.startType == StartOfPlan)
            {
                first += this.startValue;
            }

            if (this.endType == EndOfVersion)
            {
                last += this.endValue;
            }
            else if (this.endType == Next && this.endValue > 0)
            {
                last = Math.Min(last, first + this.endValue - 1);
            }

            this.Months = versionMonths.Where(m => m.Timeslot >= first && m.Timeslot <= last).ToList();

            foreach (IGrouping<ModelPeriod, ModelPeriod> year in this.Months.GroupBy(m => m.Parent))
            {
                this.Columns.AddRange(year);
                this.Columns.Add(year.Key);
            }

            List<ModelNode> sheetAccounts = MetadataCalls.SheetAccounts(instance, sheet);
            ModelNode startAccount = accountId == null ? null : ModelNode.Find(sheetAccounts, AccountId(accountId));
            this.Roots = startAccount != null ? new List<ModelNode> { startAccount } : sheetAccounts;

            this.Editable = version.Get("type") != "ACTUALS" && version.Get("locked") != "true" && (level.IsLeaf || useOnlyLevel);
        }

        /// <summary>
        /// Gets the sheet.
        /// </summary>
        public ModelNode Sheet { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public ModelNode Version { get; }

        /// <summary>
        /// Gets the level.
        /// </summary>
        public ModelNode Level { get; }

        /// <summary>
        /// Gets the months shown.
        /// </summary>
        public List<ModelPeriod> Months { get; }

        /// <summary>
        /// Gets the columns: each year's months followed by the year total.
        /// </summary>
        public List<ModelPeriod> Columns { get; } = new List<ModelPeriod>();

        /// <summary>
        /// Gets the root account rows.
        /// </summary>
        public List<ModelNode> Roots { get; }

        /// <summary>
        /// Gets a value indicating whether values can be entered: a planning version that is not
        /// locked, at a level without levels below it (or with only the level's own values).
        /// </summary>
        public bool Editable { get; }

        /// <summary>
        /// Gets the user's unsaved values when a cell update is answered, by <see cref="ModelInstance.Key"/>:
        /// they count instead of the stored values, which only the upload of Submit changes.
        /// </summary>
        public Dictionary<string, double?> Edits { get; } = new Dictionary<string, double?>();

        /// <summary>
        /// Gets the split rows shown (<see cref="AccountSplits.Rows"/>), each under its account.
        /// </summary>
        public List<ModelNode> Splits { get; } = new List<ModelNode>();

        /// <summary>
        /// Gets the account id an account row's id "A&lt;id&gt;" names (a bare id names it too).
        /// </summary>
        public static string AccountId(string rowId)
        {
            return rowId != null && rowId.StartsWith(AccountRowPrefix, StringComparison.Ordinal) ? rowId.Substring(AccountRowPrefix.Length) : rowId;
        }

        /// <summary>
        /// Gets the id of a column.
        /// </summary>
        public static string ColumnId(ModelPeriod period) => "c" + period.Id.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Finds the column with the id, or null.
        /// </summary>
        public ModelPeriod FindColumn(string columnId) => this.Columns.FirstOrDefault(c => ColumnId(c) == columnId);

        /// <summary>
        /// Finds the row account with the id "A&lt;id&gt;" or the split row with the id (a leading "_"
        /// is ignored; a total row's id finds its account), or null.
        /// </summary>
        public ModelNode FindRow(string rowId)
        {
            string id = rowId?.TrimStart('_');
            if (id != null && id.StartsWith(TotalRowPrefix, StringComparison.Ordinal))
            {
                ModelNode account = ModelNode.Find(this.Roots, id.Substring(TotalRowPrefix.Length));
                return account != null && (!account.IsLeaf || this.Splits.Any(s => s.Parent == account)) ? account : null;
            }

            return id == null ? null : this.Splits.FirstOrDefault(s => s.Id == id) ?? ModelNode.Find(this.Roots, AccountId(id));
        }

        /// <summary>
        /// Gets the value of a cell; null when blank.
        /// </summary>
        public double? Value(ModelNode account, ModelPeriod column)
        {
            return this.instance.Sum(this.Version.Id, this.levels, account, column, this.Edits);
        }

        /// <summary>
        /// Counts each account with splits as the sum of its splits, with the edits, in every month of
        /// the version (the stored values already hold the sums of the committed splits).
        /// </summary>
        public void SumSplits()
        {
            foreach (IGrouping<ModelNode, ModelNode> account in this.Splits.GroupBy(s => s.Parent).ToList())
            {
                foreach (ModelPeriod month in this.instance.VersionMonths(this.Version))
                {
                    this.Edits[ModelInstance.Key(this.Version.Id, this.Level.Id, account.Key.Id, month)] = AccountSplits.Sum(this.instance, this.Version.Id, this.Level, account, month, this.Edits);
                }
            }
        }

        /// <summary>
        /// Writes a value as the grid shows it.
        /// </summary>
        public static string Format(double? value) => value?.ToString("R", CultureInfo.InvariantCulture) ?? string.Empty;

        /// <summary>
        /// Builds the Sheet element of a structure or data response.
        /// </summary>
        /// <param name="serial">The grid serial.</param>
        /// <param name="userId">The id of the user.</param>
        public XElement SheetElement(int serial, string userId)
        {
            int rank = 0;
            return new XElement(
                "Sheet",
                this.SheetAttributes(serial, userId),
                new XElement(
                    "columns",
                    new XAttribute("num-frozen", 1),
                    new XElement(
                        "input-grid",
                        new XAttribute("code", "grid"),
                        new XAttribute("is-splitable", "false"),
                        new XAttribute("title", this.Sheet.Name),
                        new XAttribute("textSelector", "false"),
                        new XAttribute("read-only", Responses.Bool(!this.Editable)),
                        new XAttribute("id", 1))),
                new XElement(
                    "Grid",
                    new XElement("Par", new XElement("P", new XAttribute("List", string.Join(",", this.Columns.Select(ColumnId))))),
                    new XElement("LeftCols", new XElement("C", new XAttribute("Name", "h0"), new XAttribute("Width", 240), new XAttribute("CanEdit", 0))),
                    new XElement(
                        "Cols",
                        this.Columns.Select(c => new XElement(
                            "C",
                            new XAttribute("Name", ColumnId(c)),
                            new XAttribute("Width", 90),
                            new XAttribute("CanEdit", this.Editable && c.IsMonth ? 1 : 0)))),
                    new XElement(
                        "Header",
                        new XAttribute("h0", "Account"),
                        this.Columns.Select(c => new XAttribute(ColumnId(c), c.Label))),
                    new XElement("Body", new XElement("B", this.Roots.Select(r => this.RowElement(r, ref rank))))),
                this.ViewStateElement(),
                this.CurrencyElement(),
                new XElement("gridMeta", this.GridMeta().ToString(Newtonsoft.Json.Formatting.None)),
                new XElement("colIdToName", new JObject(this.Columns.Select(c => new JProperty(ColumnId(c), ColumnId(c)))).ToString(Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>
        /// Gets the attributes of the Sheet element.
        /// </summary>
        public IEnumerable<XAttribute> SheetAttributes(int serial, string userId)
        {
            yield return new XAttribute("gridSerial", serial);
            yield return new XAttribute("editable", Responses.Bool(this.Editable));
            yield return new XAttribute("canAddCellNotes", "false");
            yield return new XAttribute("allowEditsInRollupMode", "false");
            yield return new XAttribute("planHasChildren", Responses.Bool(!this.Level.IsLeaf));
            yield return new XAttribute("userId", userId);
            yield return new XAttribute("startTimeslot", 0);
            yield return new XAttribute("coarsestStratumId", ModelCalendar.YearStratumId);
            yield return new XAttribute("finestStratumId", ModelCalendar.MonthStratumId);
            yield return new XAttribute("truncationEnabled", "false");
        }

        /// <summary>
        /// Builds the view state the grid was made with.
        /// </summary>
        public XElement ViewStateElement()
        {
            return new XElement(
                "view-state",
                new XElement(
                    "persistent-view-state",
                    new XElement(
                        "time",
                        new XAttribute("selected-calendar-id", this.instance.Calendar.Id),
                        new XElement(
                            "calendar",
                            new XAttribute("id", this.instance.Calendar.Id),
                            new XAttribute("isDefault", "true"),
                            new XElement("start-period", new XAttribute("type", this.startType), new XAttribute("value", this.startValue)),
                            new XElement("end-period", new XAttribute("type", this.endType), new XAttribute("value", this.endValue))))));
        }

        /// <summary>
        /// Builds the cells of an account row and of the rows above it, for the answer to a change.
        /// </summary>
        public IEnumerable<JObject> RowCells(ModelNode account)
        {
            for (ModelNode row = account; row != null && this.FindRow(row.Id) != null; row = row.Parent)
            {
                foreach (ModelPeriod column in this.Columns)
                {
                    yield return this.Cell(row, column);
                }
            }
        }

        /// <summary>
        /// Builds the cell of a row and column, for the answer to a change.
        /// </summary>
        public JObject Cell(ModelNode row, ModelPeriod column)
        {
            return Cell(AccountSplits.IsSplit(row) ? row.Id : AccountRowPrefix + row.Id, ColumnId(column), this.Value(row, column));
        }

        /// <summary>
        /// Builds the cell of a row and column with its value (null when blank), for the answer to a change.
        /// </summary>
        public static JObject Cell(string rowId, string columnId, double? value)
        {
            return new JObject(
                new JProperty("coordinate", new JObject(new JProperty("row", rowId), new JProperty("column", columnId))),
                new JProperty("value", new JObject(new JProperty("value", value.HasValue ? (JToken)value.Value : JValue.CreateNull()))));
        }

        internal XElement CurrencyElement()
        {
            string code = this.Level.Get("currency", this.instance.Get("systemCurrency", "USD"));
            XElement currency = this.instance.Source.Element("currencies")?.Elements("currency").FirstOrDefault(c => (string)c.Attribute("code") == code);
            return new XElement(
                "Currency",
                new XAttribute("code", code),
                new XAttribute("desc", (string)currency?.Attribute("description") ?? code),
                new XAttribute("precision", (string)currency?.Attribute("precision") ?? "2"));
        }

        private XElement RowElement(ModelNode account, ref int rank)
        {
            int accountRank = ++rank;
            var children = new List<XElement>();
            foreach (ModelNode child in account.Children)
            {
                children.Add(this.RowElement(child, ref rank));
            }

            // An account's splits are its editable rows "S<id>" with their names.
            List<ModelNode> splits = this.Splits.Where(s => s.Parent == account).ToList();
            foreach (ModelNode split in splits)
            {
                children.Add(this.RowElement(split.Id, split.Name, ++rank, this.Editable, split, null));
            }

            // An account with children or splits keeps its name on its own row and its sums on its
            // total row, a last child "T_A<id>" labelled "Total", as the add-in labels the total rows
            // it adds (it takes the row for a total and writes the account's recalculated values there).
            bool plain = account.IsLeaf && splits.Count == 0;
            if (!plain)
            {
                children.Add(this.RowElement(TotalRowPrefix + account.Id, "Total", ++rank, false, account, null));
            }

            return this.RowElement(AccountRowPrefix + account.Id, account.Name, accountRank, this.Editable && plain, plain ? account : null, children);
        }

        private XElement RowElement(string id, string name, int rank, bool editable, ModelNode sums, List<XElement> children)
        {
            var values = new List<string> { id, rank.ToString(CultureInfo.InvariantCulture) };
            values.AddRange(this.Columns.Select(c => sums == null ? string.Empty : Format(this.Value(sums, c))));

            // Each row's text ends with the separator, so that a parent's text stays apart from
            // its children's when a reader joins them.
            return new XElement(
                "I",
                new XAttribute("id", id),
                new XAttribute("rn", values[1]),
                new XAttribute("CanEdit", Responses.Bool(editable)),
                new XAttribute("h0", name),
                new XAttribute("h0Id", id),
                new XAttribute("canAddSplit", "false"),
                new XAttribute("canSplitRow", "false"),
                this.Columns.Where(c => !c.IsMonth).Select(c => new XAttribute(ColumnId(c) + "CanEdit", "false")),
                string.Join("@", values) + "@",
                children);
        }

        /// <summary>
        /// Builds the grid's column metadata: each column's id, timeslot (a month), actuals and rollup flags.
        /// </summary>
        internal JObject GridMeta()
        {
            var meta = new JObject();
            foreach (ModelPeriod column in this.Columns)
            {
                var entry = new JObject(new JProperty("i", ColumnId(column)));
                if (column.IsMonth)
                {
                    entry.Add("s", column.Timeslot);
                }

                entry.Add("a", this.Version.Get("type") == "ACTUALS" ? 1 : 0);
                entry.Add("sl", column.IsMonth ? 0 : 1);
                meta.Add(ColumnId(column), entry);
            }

            return meta;
        }
    }
}
