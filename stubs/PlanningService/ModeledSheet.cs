// Stands in for the maker's planning service: the grid of a modeled sheet (one row per record,
// with its dimension values and months, and the input account's total row) for one version and
// level, computed from the sheet's records.
namespace PlanningService
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The rows, columns and values of a modeled sheet for a version and a level.
    /// </summary>
    public sealed class ModeledSheet
    {
        /// <summary>
        /// The prefix of a dimension column's id ("dim10") and of a record's dimension attribute.
        /// </summary>
        public const string DimensionPrefix = "dim";

        private const string LabelColumn = "h0";

        /// <summary>
        /// Initializes a new instance of the <see cref="ModeledSheet"/> class.
        /// </summary>
        /// <param name="grid">The sheet's grid, for its version, level, months and columns.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="records">The records of the version and level.</param>
        public ModeledSheet(SheetGrid grid, ModelInstance instance, List<ModeledRecord> records)
        {
            this.Grid = grid;
            this.Records = records;
            this.Account = grid.Roots.First();
            this.Dimensions = grid.Sheet.Get("dimensions", string.Empty).Split(',').Select(id => ModelNode.Find(instance.Dimensions, id)).Where(d => d != null).ToList();
            this.DimensionValues = this.Dimensions.ToDictionary(d => d.Id, d => instance.DimensionValues[d.Id]);
        }

        /// <summary>
        /// Gets the grid the sheet is shown with.
        /// </summary>
        public SheetGrid Grid { get; }

        /// <summary>
        /// Gets the records of the version and level.
        /// </summary>
        public List<ModeledRecord> Records { get; }

        /// <summary>
        /// Gets the input account, which the records belong to.
        /// </summary>
        public ModelNode Account { get; }

        /// <summary>
        /// Gets the dimension columns.
        /// </summary>
        public List<ModelNode> Dimensions { get; }

        /// <summary>
        /// Gets the value tree of each dimension column, by dimension id.
        /// </summary>
        public Dictionary<string, List<ModelNode>> DimensionValues { get; }

        /// <summary>
        /// Gets the id of the total row: "A" and the input account's id.
        /// </summary>
        public string TotalRowId => SheetGrid.AccountRowPrefix + this.Account.Id;

        /// <summary>
        /// Finds the record with the row id, or null.
        /// </summary>
        public ModeledRecord FindRecord(string rowId) => this.Records.FirstOrDefault(r => r.RowId == rowId);

        /// <summary>
        /// Gets the records a record splits into.
        /// </summary>
        public IEnumerable<ModeledRecord> Children(ModeledRecord record) => this.Records.Where(r => r.ParentId == record.Id);

        /// <summary>
        /// Gets the value of a record (with the records below it), or of the total row for null,
        /// in a column; null when blank.
        /// </summary>
        public double? Value(ModeledRecord record, ModelPeriod column)
        {
            var amounts = this.Below(record).SelectMany(r => column.Months.Where(m => r.Amounts.ContainsKey(m.Id)).Select(m => r.Amounts[m.Id])).ToList();
            return amounts.Count == 0 ? (double?)null : amounts.Sum();
        }

        /// <summary>
        /// Builds the Sheet element of a structure or data response.
        /// </summary>
        public XElement SheetElement(int serial, string userId)
        {
            bool editable = this.Grid.Editable;
            List<string> names = this.Dimensions.Select((d, i) => "h" + (i + 1).ToString(CultureInfo.InvariantCulture)).ToList();
            JObject meta = this.Grid.GridMeta();
            var idToName = new JObject(this.Dimensions.Select((d, i) => new JProperty(DimensionPrefix + d.Id, names[i])));
            for (int i = 0; i < names.Count; i++)
            {
                meta.Add(names[i], new JObject(new JProperty("i", DimensionPrefix + this.Dimensions[i].Id), new JProperty("a", 0), new JProperty("sl", 0)));
            }

            foreach (ModelPeriod column in this.Grid.Columns)
            {
                idToName.Add(SheetGrid.ColumnId(column), SheetGrid.ColumnId(column));
            }

            // The label column is hidden: the records show their dimension values first, and the
            // total row its label in the first dimension column.
            int rank = 0;
            return new XElement(
                "Sheet",
                this.Grid.SheetAttributes(serial, userId),
                new XElement(
                    "columns",
                    new XAttribute("num-frozen", names.Count),
                    this.Dimensions.Select(d => new XElement(
                        "dimension",
                        new XAttribute("id", d.Id),
                        new XAttribute("name", d.Name),
                        new XAttribute("code", d.Get("shortName", d.Name)),
                        new XAttribute("title", d.Name),
                        new XAttribute("is-splitable", "true"),
                        new XAttribute("textSelector", "false"),
                        new XAttribute("read-only", Responses.Bool(!editable)),
                        new XAttribute("editable", Responses.Bool(editable)),
                        new XElement("values", this.DimensionValues[d.Id].SelectMany(v => v.SelfAndDescendants()).Select(ValueElement)))),
                    new XElement(
                        "input-grid",
                        new XAttribute("code", "grid"),
                        new XAttribute("is-splitable", "false"),
                        new XAttribute("title", this.Grid.Sheet.Name),
                        new XAttribute("textSelector", "false"),
                        new XAttribute("read-only", Responses.Bool(!editable)),
                        new XAttribute("id", 1))),
                new XElement(
                    "Grid",
                    new XElement("Par", new XElement("P", new XAttribute("List", string.Join(",", this.Grid.Columns.Select(SheetGrid.ColumnId))))),
                    new XElement(
                        "LeftCols",
                        new XElement("C", new XAttribute("Name", LabelColumn), new XAttribute("Width", 160), new XAttribute("CanEdit", 0), new XAttribute("Visible", 0)),
                        names.Select(n => new XElement("C", new XAttribute("Name", n), new XAttribute("Width", 120), new XAttribute("CanEdit", editable ? 1 : 0)))),
                    new XElement(
                        "Cols",
                        this.Grid.Columns.Select(c => new XElement(
                            "C",
                            new XAttribute("Name", SheetGrid.ColumnId(c)),
                            new XAttribute("Width", 90),
                            new XAttribute("CanEdit", editable && c.IsMonth ? 1 : 0)))),
                    new XElement(
                        "Header",
                        new XAttribute(LabelColumn, "Record"),
                        this.Dimensions.Select((d, i) => new XAttribute(names[i], d.Name)),
                        this.Grid.Columns.Select(c => new XAttribute(SheetGrid.ColumnId(c), c.Label))),
                    new XElement(
                        "Body",
                        new XElement(
                            "B",
                            this.Records.Where(r => r.ParentId == 0).Select(r => this.RowElement(r, names, ref rank)).ToList(),
                            this.RowElement(this.TotalRowId, "Total", ++rank, false, null, names.Take(1).Select(n => new XAttribute(n, "Total")).ToList(), null)))),
                this.Grid.ViewStateElement(),
                this.Grid.CurrencyElement(),
                new XElement("input-account", new XElement("I", new XAttribute("id", this.Account.Id), new XAttribute("rn", 0), new XAttribute(LabelColumn, this.Account.Name), new XAttribute(LabelColumn + "Id", this.Account.Id), this.Account.Id + "@0@")),
                new XElement("gridMeta", meta.ToString(Newtonsoft.Json.Formatting.None)),
                new XElement("colIdToName", idToName.ToString(Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>
        /// Builds the cells of a record's dimension columns, for the answer to a row change.
        /// </summary>
        public IEnumerable<JObject> DimensionCells(ModeledRecord record)
        {
            return this.Dimensions.Select(d => Cell(record.RowId, DimensionPrefix + d.Id, record.Dimensions.TryGetValue(d.Id, out string value) ? value : null, d.Id));
        }

        /// <summary>
        /// Builds the cells of a record's columns (of the total row for null) and of the rows above
        /// it, for the answer to a change.
        /// </summary>
        public IEnumerable<JObject> RowCells(ModeledRecord record)
        {
            for (ModeledRecord row = record; row != null; row = this.Records.FirstOrDefault(r => r.Id == row.ParentId))
            {
                foreach (ModelPeriod column in this.Grid.Columns)
                {
                    yield return Cell(row.RowId, SheetGrid.ColumnId(column), this.Value(row, column));
                }
            }

            foreach (ModelPeriod column in this.Grid.Columns)
            {
                yield return Cell(this.TotalRowId, SheetGrid.ColumnId(column), this.Value(null, column));
            }
        }

        /// <summary>
        /// Gets the value a new record takes in a dimension: its default value, else its first.
        /// </summary>
        public string DefaultValue(ModelNode dimension)
        {
            List<ModelNode> values = this.DimensionValues[dimension.Id].SelectMany(v => v.SelfAndDescendants()).ToList();
            return (values.FirstOrDefault(v => v.Get("isDefault") == "true") ?? values.FirstOrDefault())?.Id;
        }

        private static JObject Cell(string rowId, string columnId, object value, string dimensionId = null)
        {
            var coordinate = new JObject(new JProperty("row", rowId), new JProperty("column", columnId));
            if (dimensionId != null)
            {
                coordinate.Add("columnId", dimensionId);
            }

            return new JObject(new JProperty("coordinate", coordinate), new JProperty("value", new JObject(new JProperty("value", value == null ? JValue.CreateNull() : JToken.FromObject(value)))));
        }

        private static XElement ValueElement(ModelNode value)
        {
            int level = 1;
            for (ModelNode parent = value.Parent; parent != null; parent = parent.Parent)
            {
                level++;
            }

            return new XElement(
                "value",
                new XAttribute("id", value.Id),
                new XAttribute("code", value.Code),
                new XAttribute("displayName", value.Code),
                new XAttribute("level", level),
                new XAttribute("parentId", value.Parent?.Id ?? "0"),
                new XAttribute("visible", "true"));
        }

        private IEnumerable<ModeledRecord> Below(ModeledRecord record)
        {
            return record == null ? this.Records : new[] { record }.Concat(this.Children(record).SelectMany(this.Below));
        }

        private XElement RowElement(ModeledRecord record, List<string> names, ref int rank)
        {
            int recordRank = ++rank;
            var children = new List<XElement>();
            foreach (ModeledRecord child in this.Children(record))
            {
                children.Add(this.RowElement(child, names, ref rank));
            }

            // A record with records below it shows their sums with its own: its months cannot be edited.
            bool editableMonths = children.Count == 0;
            var codes = new List<XAttribute>();
            for (int i = 0; i < names.Count; i++)
            {
                ModelNode value = record.Dimensions.TryGetValue(this.Dimensions[i].Id, out string valueId) ? ModelNode.Find(this.DimensionValues[this.Dimensions[i].Id], valueId) : null;
                codes.Add(new XAttribute(names[i], value?.Code ?? string.Empty));
                codes.Add(new XAttribute(names[i] + "Id", value?.Id ?? string.Empty));
            }

            return this.RowElement(record.RowId, record.Label, recordRank, editableMonths, record, codes, children);
        }

        private XElement RowElement(string id, string label, int rank, bool editableMonths, ModeledRecord record, List<XAttribute> codes, List<XElement> children)
        {
            bool editable = this.Grid.Editable && record != null;
            var values = new List<string> { id, rank.ToString(CultureInfo.InvariantCulture) };
            values.AddRange(this.Grid.Columns.Select(c => SheetGrid.Format(this.Value(record, c))));

            // As on a standard sheet, the row's text ends with the separator, apart from its children's.
            return new XElement(
                "I",
                new XAttribute("id", id),
                new XAttribute("rn", values[1]),
                new XAttribute("CanEdit", Responses.Bool(editable)),
                new XAttribute(LabelColumn, label),
                new XAttribute(LabelColumn + "Id", id),
                codes,
                new XAttribute("canAddSplit", "false"),
                new XAttribute("canSplitRow", Responses.Bool(editable)),
                new XAttribute("canDeleteSplit", Responses.Bool(editable)),
                this.Grid.Columns.Where(c => !c.IsMonth || !editable || !editableMonths).Select(c => new XAttribute(SheetGrid.ColumnId(c) + "CanEdit", "false")),
                string.Join("@", values) + "@",
                children);
        }
    }
}
