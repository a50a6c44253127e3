// Stands in for the maker's planning service: the grid of a cube sheet for one version, computed
// from the served model. Its dimensions are the levels, the accounts and the time of the sheet and
// the dimension it names (Region); one lies on the x axis (a column per member), one or more on
// the y axis (a row per combination of their members) and each other one is sliced to its
// selected member. A cell sums the region parts of its members' values (CubeValues).
namespace PlanningService
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The dimensions, axes, rows, columns and values of a cube sheet for a version.
    /// </summary>
    public sealed class CubeSheet
    {
        /// <summary>
        /// The id of the level dimension.
        /// </summary>
        public const string LevelId = "-1";

        /// <summary>
        /// The id of the account dimension.
        /// </summary>
        public const string AccountsId = "-2";

        /// <summary>
        /// The id of the time dimension.
        /// </summary>
        public const string TimeId = "-3";

        private const string TotalPrefix = "T_";

        private readonly ModelInstance instance;
        private readonly string regionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeSheet"/> class.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="sheet">The cube sheet.</param>
        /// <param name="version">The version.</param>
        /// <param name="levelId">The level of the call's filters, selected when the view state selects none.</param>
        /// <param name="viewState">The view-state element of the call (its axes, selected members and time range), or null for the sheet's own.</param>
        public CubeSheet(ModelInstance instance, ModelNode sheet, ModelNode version, string levelId, XElement viewState)
        {
            this.instance = instance;
            this.Version = version;
            this.regionId = sheet.Get("dimension");
            XElement persistent = viewState?.Element("persistent-view-state");
            XElement axes = persistent?.Element("cube-dims");
            this.XAxis = (string)axes?.Attribute("x-dim-id") ?? sheet.Get("xAxis");
            this.YAxis = ((string)axes?.Attribute("y-dim-id") ?? sheet.Get("yAxis")).Split(',').ToList();

            // The time selection comes in the calendar's cube-dim, the others in cube-dims.
            Dictionary<string, string> selected = (persistent?.Descendants("cube-dim") ?? Enumerable.Empty<XElement>())
                .GroupBy(d => (string)d.Attribute("id")).ToDictionary(g => g.Key, g => (string)g.Last().Attribute("sel-dv-id"));
            HashSet<string> levelIds = MetadataCalls.SheetLevels(instance, sheet);
            IEnumerable<ModelNode> levels = instance.Levels.SelectMany(l => l.SelfAndDescendants()).Where(l => levelIds.Contains(l.Id) && !levelIds.Contains(l.Parent?.Id));
            this.Add(LevelId, "Levels", levels.Select(l => Member(l, string.Empty)), selected, levelId);
            this.Level = this.Dimensions[0].Selected?.Node;
            if (this.Level == null)
            {
                return;
            }

            this.Add(AccountsId, "Accounts", MetadataCalls.SheetAccounts(instance, sheet).Select(a => Member(a, "A")), selected, null);

            // The time range of the view state gives the years and months, as on a standard sheet.
            this.Grid = new SheetGrid(instance, sheet, version, this.Level, this.YAxis.Contains(LevelId) || this.XAxis == LevelId, null, viewState);
            this.Add(
                TimeId,
                "Time",
                this.Grid.Columns.Where(c => !c.IsMonth).Select(y => new CubeMember(y.Id.ToString(CultureInfo.InvariantCulture), y.Label, null, y, this.Grid.Months.Where(m => m.Parent == y).Select(m => new CubeMember(m.Id.ToString(CultureInfo.InvariantCulture), m.Label, null, m, null)))),
                selected,
                null);
            List<ModelNode> values = instance.DimensionValues[this.regionId];
            string defaultValue = values.SelectMany(v => v.SelfAndDescendants()).FirstOrDefault(v => v.Get("isDefault") == "true")?.Id;
            this.Add(this.regionId, ModelNode.Find(instance.Dimensions, this.regionId).Name, values.Select(v => Member(v, string.Empty)), selected, defaultValue);
            if (this.Dimensions.Any(d => d.Id == this.XAxis) && this.YAxis.Count > 0 && this.YAxis.All(y => y != this.XAxis && this.Dimensions.Any(d => d.Id == y)))
            {
                this.Rows = this.RowsOf(0, new List<CubeMember>(), this.Dimension(this.YAxis[0]).Roots);
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public ModelNode Version { get; }

        /// <summary>
        /// Gets the selected level, or null when the sheet is not used on the level asked for.
        /// </summary>
        public ModelNode Level { get; }

        /// <summary>
        /// Gets the standard grid of the selected level, whose columns are the time range shown.
        /// </summary>
        public SheetGrid Grid { get; }

        /// <summary>
        /// Gets the id of the dimension on the x axis.
        /// </summary>
        public string XAxis { get; }

        /// <summary>
        /// Gets the ids of the dimensions on the y axis.
        /// </summary>
        public List<string> YAxis { get; }

        /// <summary>
        /// Gets the dimensions: levels, accounts, time and the sheet's dimension.
        /// </summary>
        public List<CubeDimension> Dimensions { get; } = new List<CubeDimension>();

        /// <summary>
        /// Gets the top rows, or null when the axes name no dimension of the sheet.
        /// </summary>
        public List<CubeRow> Rows { get; }

        /// <summary>
        /// Gets the columns: the members of the x axis, each after the members below it.
        /// </summary>
        public IEnumerable<CubeMember> Columns => AfterChildren(this.Dimension(this.XAxis).Roots);

        /// <summary>
        /// Gets every row that holds values.
        /// </summary>
        public IEnumerable<CubeRow> ValueRows => this.Rows.SelectMany(r => r.SelfAndDescendants()).Where(r => r.HoldsValues);

        /// <summary>
        /// Gets the user's unsaved region parts when a cell update is answered, by <see cref="CubeValues.Key"/>.
        /// </summary>
        public Dictionary<string, double?> Edits { get; } = new Dictionary<string, double?>();

        /// <summary>
        /// Gets a dimension by id, or null.
        /// </summary>
        public CubeDimension Dimension(string id) => this.Dimensions.FirstOrDefault(d => d.Id == id);

        /// <summary>
        /// Gets the name of a column.
        /// </summary>
        public static string ColumnName(CubeMember column) => "c" + column.Id;

        /// <summary>
        /// Finds the row that holds values with the id (a row id joins its members' ids; a
        /// total row's member id starts with T_), or null.
        /// </summary>
        public CubeRow FindRow(string rowId) => this.ValueRows.FirstOrDefault(r => r.Id == rowId?.TrimStart('_'));

        /// <summary>
        /// Gets the members of a cell: the row's and the column's, then the selected members.
        /// </summary>
        public Dictionary<string, CubeMember> Cell(IEnumerable<CubeMember> rowMembers, CubeMember column)
        {
            Dictionary<string, CubeMember> cell = this.Dimensions.ToDictionary(d => d.Id, d => d.Selected);
            foreach (var member in this.YAxis.Zip(rowMembers, (id, m) => new { id, m }))
            {
                cell[member.id] = member.m;
            }

            cell[this.XAxis] = column;
            return cell;
        }

        /// <summary>
        /// Gets whether a cell can be edited: each of its members has no members below it, in a
        /// planning version that is not locked.
        /// </summary>
        public bool Editable(Dictionary<string, CubeMember> cell)
        {
            return this.Version.Get("type") != "ACTUALS" && this.Version.Get("locked") != "true" && cell.Values.All(m => m.Children.Count == 0);
        }

        /// <summary>
        /// Gets the value of a cell; null when blank.
        /// </summary>
        public double? Value(Dictionary<string, CubeMember> cell)
        {
            return CubeValues.Sum(
                this.instance,
                this.Version.Id,
                cell[LevelId].Node.SelfAndDescendants(),
                cell[AccountsId].Node.SelfAndDescendants().Where(a => a.IsLeaf),
                cell[TimeId].Period.Months,
                cell[this.regionId].Node.SelfAndDescendants(),
                this.Edits);
        }

        /// <summary>
        /// Gets the key of an editable cell's region part.
        /// </summary>
        public string Key(Dictionary<string, CubeMember> cell)
        {
            return CubeValues.Key(this.Version.Id, cell[LevelId].Node.Id, cell[AccountsId].Node.Id, cell[TimeId].Period, cell[this.regionId].Node.Id);
        }

        /// <summary>
        /// Stores an editable cell's region part; a null value clears it.
        /// </summary>
        public void Store(Dictionary<string, CubeMember> cell, double? value)
        {
            CubeValues.Store(this.instance, this.Version.Id, cell[LevelId].Node, cell[AccountsId].Node, cell[TimeId].Period, cell[this.regionId].Node.Id, value);
        }

        /// <summary>
        /// Builds the Sheet element of a structure or data response.
        /// </summary>
        public XElement SheetElement(int serial, string userId)
        {
            List<CubeMember> columns = this.Columns.ToList();
            int rank = 0;
            bool editable = this.Grid.Editable;
            return new XElement(
                "Sheet",
                this.Grid.SheetAttributes(serial, userId),
                new XElement(
                    "columns",
                    new XAttribute("num-frozen", 1),
                    new XElement("input-grid", new XAttribute("code", "grid"), new XAttribute("title", this.Dimension(this.XAxis).Name), new XAttribute("read-only", Responses.Bool(!editable)), new XAttribute("id", 1))),
                new XElement(
                    "Grid",
                    new XElement("Par", new XElement("P", new XAttribute("List", string.Join(",", columns.Select(ColumnName))))),
                    new XElement("LeftCols", new XElement("C", new XAttribute("Name", "h0"), new XAttribute("Width", 240), new XAttribute("CanEdit", 0))),
                    new XElement("Cols", columns.Select(c => new XElement("C", new XAttribute("Name", ColumnName(c)), new XAttribute("Width", 90), new XAttribute("CanEdit", editable && c.Children.Count == 0 ? 1 : 0)))),
                    new XElement("Header", new XAttribute("h0", string.Join(" / ", this.YAxis.Select(y => this.Dimension(y).Name))), columns.Select(c => new XAttribute(ColumnName(c), c.Name))),
                    new XElement("Body", new XElement("B", this.Rows.Select(r => this.RowElement(r, columns, ref rank))))),
                this.ViewStateElement(),
                this.DimensionsElement(),
                this.Grid.CurrencyElement(),
                new XElement("gridMeta", new JObject(columns.Select(c => new JProperty(ColumnName(c), this.ColumnMeta(c)))).ToString(Newtonsoft.Json.Formatting.None)),
                new XElement("colIdToName", new JObject(columns.Select(c => new JProperty(c.Id, ColumnName(c)))).ToString(Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>
        /// Builds the view state the grid was made with: its time range, axes and selected members.
        /// </summary>
        public XElement ViewStateElement()
        {
            XElement viewState = this.Grid.ViewStateElement();
            viewState.Element("persistent-view-state").Add(
                new XElement(
                    "cube-dims",
                    new XAttribute("x-dim-id", this.XAxis),
                    new XAttribute("y-dim-id", string.Join(",", this.YAxis)),
                    this.Dimensions.Select(d => new XElement("cube-dim", new XAttribute("id", d.Id), new XAttribute("sel-dv-id", d.Selected.Id)))));
            return viewState;
        }

        /// <summary>
        /// Builds the cube-dims element: the axes and each dimension with its members and the
        /// selected one.
        /// </summary>
        public XElement DimensionsElement()
        {
            return new XElement(
                "cube-dims",
                new XAttribute("x-dim-id", this.XAxis),
                new XAttribute("y-dim-id", string.Join(",", this.YAxis)),
                this.Dimensions.Select(d => new XElement(
                    "cube-dim",
                    new XAttribute("id", d.Id),
                    new XAttribute("name", d.Name),
                    new XAttribute("code", d.Name),
                    new XAttribute("tip", d.Name),
                    new XAttribute("sel-dv-id", d.Selected.Id),
                    new XElement("cube-vals", d.Roots.Select(MemberElement)))));
        }

        /// <summary>
        /// Builds the cells of the rows whose members hold those of <paramref name="row"/>, for the
        /// answer to a change.
        /// </summary>
        public IEnumerable<JObject> RowCells(CubeRow row)
        {
            foreach (CubeRow above in this.ValueRows.Where(r => r.Members.Zip(row.Members, (a, m) => a.SelfAndDescendants().Contains(m)).All(c => c)))
            {
                foreach (CubeMember column in this.Columns)
                {
                    yield return SheetGrid.Cell(above.Id, column.Id, this.Value(this.Cell(above.Members, column)));
                }
            }
        }

        private JObject ColumnMeta(CubeMember column)
        {
            // A month carries its timeslot; a year is a time rollup.
            var meta = new JObject(new JProperty("i", column.Id));
            if (column.Period?.IsMonth == true)
            {
                meta.Add("s", column.Period.Timeslot);
            }

            meta.Add("a", this.Version.Get("type") == "ACTUALS" ? 1 : 0);
            meta.Add("sl", column.Period?.IsMonth == false ? 1 : 0);
            return meta;
        }

        private static CubeMember Member(ModelNode node, string prefix)
        {
            return new CubeMember(prefix + node.Id, node.Name, node, null, node.Children.Select(c => Member(c, prefix)));
        }

        private static IEnumerable<CubeMember> AfterChildren(IEnumerable<CubeMember> members)
        {
            return members.SelectMany(m => AfterChildren(m.Children).Concat(new[] { m }));
        }

        private static XElement MemberElement(CubeMember member)
        {
            // The attribute list: the member's number, how many members lie below it, not a
            // phantom, not locked, shown as a number, whether it is a root.
            return new XElement(
                "v",
                new XAttribute("i", member.Id),
                new XAttribute("n", member.Name),
                new XAttribute("a", string.Join(",", member.Period?.Id.ToString(CultureInfo.InvariantCulture) ?? member.Node.Id, member.Children.Count, 0, 0, 0, member.Parent == null ? 1 : 0, 0, 0, 0, 0, 0, 0)),
                member.Children.Select(MemberElement));
        }

        private void Add(string id, string name, IEnumerable<CubeMember> roots, Dictionary<string, string> selected, string defaultId)
        {
            var dimension = new CubeDimension(id, name, roots.ToList());
            selected.TryGetValue(id, out string selectedId);
            dimension.Selected = dimension.Find(selectedId) ?? (defaultId == null ? dimension.Roots.FirstOrDefault() : dimension.Find(defaultId));
            this.Dimensions.Add(dimension);
        }

        private List<CubeRow> RowsOf(int axis, List<CubeMember> members, IEnumerable<CubeMember> values)
        {
            return values.Select(v => this.RowOf(axis, members, v, false)).ToList();
        }

        private CubeRow RowOf(int axis, List<CubeMember> members, CubeMember value, bool total)
        {
            // A member with members below it keeps its name on its own row and its sums on its
            // total row, the last below it; on the last dimension of the y axis a row holds values,
            // on the others the rows of the next dimension lie below it.
            var rowMembers = new List<CubeMember>(members) { value };
            bool last = axis == this.YAxis.Count - 1;
            var row = new CubeRow(
                string.Join(",", members.Select(m => m.Id).Concat(new[] { (total ? TotalPrefix : string.Empty) + value.Id })),
                total ? "Total" : value.Name,
                rowMembers,
                last && (total || value.Children.Count == 0));
            if (!total && value.Children.Count > 0)
            {
                row.Children.AddRange(this.RowsOf(axis, members, value.Children));
                row.Children.Add(this.RowOf(axis, members, value, true));
            }
            else if (!last)
            {
                row.Children.AddRange(this.RowsOf(axis + 1, rowMembers, this.Dimension(this.YAxis[axis + 1]).Roots));
            }

            return row;
        }

        private XElement RowElement(CubeRow row, List<CubeMember> columns, ref int rank)
        {
            int rowRank = ++rank;
            var children = new List<XElement>();
            foreach (CubeRow child in row.Children)
            {
                children.Add(this.RowElement(child, columns, ref rank));
            }

            List<Dictionary<string, CubeMember>> cells = columns.Select(c => this.Cell(row.Members, c)).ToList();
            var values = new List<string> { row.Id, rowRank.ToString(CultureInfo.InvariantCulture) };
            values.AddRange(cells.Select(c => row.HoldsValues ? SheetGrid.Format(this.Value(c)) : string.Empty));
            return new XElement(
                "I",
                new XAttribute("id", row.Id),
                new XAttribute("rn", rowRank),
                new XAttribute("CanEdit", Responses.Bool(row.HoldsValues && cells.Any(this.Editable))),
                new XAttribute("h0", row.Name),
                new XAttribute("h0Id", row.Id),
                new XAttribute("canAddSplit", "false"),
                new XAttribute("canSplitRow", "false"),
                columns.Where((c, i) => !this.Editable(cells[i])).Select(c => new XAttribute(ColumnName(c) + "CanEdit", "false")),
                string.Join("@", values) + "@",
                children);
        }
    }

    /// <summary>
    /// A dimension of a cube sheet, with its members and the selected one.
    /// </summary>
    public sealed class CubeDimension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimension"/> class.
        /// </summary>
        public CubeDimension(string id, string name, List<CubeMember> roots)
        {
            this.Id = id;
            this.Name = name;
            this.Roots = roots;
        }

        /// <summary>
        /// Gets the dimension id.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the top members.
        /// </summary>
        public List<CubeMember> Roots { get; }

        /// <summary>
        /// Gets or sets the selected member.
        /// </summary>
        public CubeMember Selected { get; set; }

        /// <summary>
        /// Finds a member by id, or null.
        /// </summary>
        public CubeMember Find(string id) => this.Roots.SelectMany(r => r.SelfAndDescendants()).FirstOrDefault(m => m.Id == id);
    }

    /// <summary>
    /// A member of a cube dimension: a level, an account, a year or month, or a dimension value.
    /// </summary>
    public sealed class CubeMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CubeMember"/> class.
        /// </summary>
        public CubeMember(string id, string name, ModelNode node, ModelPeriod period, IEnumerable<CubeMember> children)
        {
            this.Id = id;
            this.Name = name;
            this.Node = node;
            this.Period = period;
            foreach (CubeMember child in children ?? Enumerable.Empty<CubeMember>())
            {
                child.Parent = this;
                this.Children.Add(child);
            }
        }

        /// <summary>
        /// Gets the member id, as the cells and rows name it.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the level, account or dimension value, or null.
        /// </summary>
        public ModelNode Node { get; }

        /// <summary>
        /// Gets the year or month, or null.
        /// </summary>
        public ModelPeriod Period { get; }

        /// <summary>
        /// Gets the member above, or null.
        /// </summary>
        public CubeMember Parent { get; private set; }

        /// <summary>
        /// Gets the members below.
        /// </summary>
        public List<CubeMember> Children { get; } = new List<CubeMember>();

        /// <summary>
        /// Gets this member and all members below it.
        /// </summary>
        public IEnumerable<CubeMember> SelfAndDescendants() => new[] { this }.Concat(this.Children.SelectMany(c => c.SelfAndDescendants()));
    }

    /// <summary>
    /// A row of a cube sheet: a combination of members of the y axis' dimensions.
    /// </summary>
    public sealed class CubeRow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CubeRow"/> class.
        /// </summary>
        public CubeRow(string id, string name, List<CubeMember> members, bool holdsValues)
        {
            this.Id = id;
            this.Name = name;
            this.Members = members;
            this.HoldsValues = holdsValues;
        }

        /// <summary>
        /// Gets the row id: its members' ids joined by commas.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the name shown.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the members, one for each dimension of the y axis up to this row's.
        /// </summary>
        public List<CubeMember> Members { get; }

        /// <summary>
        /// Gets a value indicating whether the row holds values (it has a member of each
        /// dimension of the y axis).
        /// </summary>
        public bool HoldsValues { get; }

        /// <summary>
        /// Gets the rows below.
        /// </summary>
        public List<CubeRow> Children { get; } = new List<CubeRow>();

        /// <summary>
        /// Gets this row and all rows below it.
        /// </summary>
        public IEnumerable<CubeRow> SelfAndDescendants() => new[] { this }.Concat(this.Children.SelectMany(c => c.SelfAndDescendants()));
    }
}
