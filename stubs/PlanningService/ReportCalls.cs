// Stands in for the maker's planning service: the customReportValues call (the values of a report
// grid of row, column and filter axes), computed from the served model, and the hypercube calls
// of Set Values (the locks of a grid's cells and the write of values), answered from and applied
// to it.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Answers the report value calls and the hypercube calls of Set Values.
    /// </summary>
    public static class ReportCalls
    {
        /// <summary>
        /// The tier type of calendar (time) elements in a request.
        /// </summary>
        public const string CalendarType = "time";

        /// <summary>
        /// The coordinate type of the calendar elements in a response, computed from the request's.
        /// </summary>
        public const string CalculatedCalendarType = "ccal";

        /// <summary>
        /// What keeps a hypercube cell from being written, by lock code.
        /// </summary>
        private static readonly Dictionary<string, string> Locks = new Dictionary<string, string>
        {
            ["closed-version"] = "The version is actuals or locked and cannot be edited.",
            ["rollup"] = "The cell sums other cells (an account or a level with others below it, or more than a month) and cannot be edited.",
            ["outside-version"] = "The month is outside the version.",
            ["not-a-cell"] = "The cell names no account, level, version and month of the model.",
            ["not-a-number"] = "The value is not a number.",
        };

        /// <summary>
        /// customReportValues: each segment of the Y (row) and X (column) axes gives a row or column
        /// per combination of its tiers' elements (a rollup is one element); each cell sums the
        /// stored values of its accounts, levels (with the levels below them), versions and months,
        /// taking what the row and column leave open from the filter axis, then from the defaults
        /// (the default version, every level, the version's months). Dimension, attribute and
        /// currency tiers only name the cells: the model keeps values per account, level, version
        /// and month alone. Rows whose cells are all blank (suppress-zeroes 1) or blank or zero (2)
        /// are left out.
        /// </summary>
        public static XElement CustomReportValues(ApiCall call)
        {
            XElement report = call.Child("report");
            if (report == null)
            {
                return Responses.Error("Invalid-argument", "The call holds no report.");
            }

            List<List<Member>> rows = Lines(call.Instance, report, "Y");
            List<List<Member>> columns = Lines(call.Instance, report, "X");
            List<Member> filters = Lines(call.Instance, report, "FILTER").SelectMany(l => l).ToList();
            if (rows.Count == 0 || columns.Count == 0)
            {
                return Responses.Error("Invalid-argument", "A report needs an X and a Y axis.");
            }

            string suppress = (string)report.Attribute("suppress-zeroes");
            var rowElements = new List<XElement>();
            foreach (List<Member> row in rows)
            {
                var cells = new List<XElement>();
                bool shown = suppress != "1" && suppress != "2";
                for (int column = 0; column < columns.Count; column++)
                {
                    double? value = Value(call.Instance, row.Concat(columns[column]).Concat(filters).ToList(), out bool valid);
                    shown |= valid && value.HasValue && (suppress == "1" || value.Value != 0);
                    cells.Add(new XElement(
                        "cell",
                        new XAttribute("col", column + 1),
                        !valid ? new XAttribute("invalid", "1") : null,
                        valid && !value.HasValue ? new XAttribute("blank", "1") : null,
                        new XAttribute("value", (value ?? 0).ToString("R", CultureInfo.InvariantCulture))));
                }

                if (shown)
                {
                    rowElements.Add(new XElement("row", Coordinates(row), cells));
                }
            }

            return Responses.Success(
                new XElement(
                    "report",
                    filters.Count == 0 ? null : new XElement("filters", Coordinates(filters)),
                    new XElement("cols", columns.Select((c, index) => new XElement("col", new XAttribute("id", index + 1), Coordinates(c)))),
                    new XElement("rows", rowElements)));
        }

        /// <summary>
        /// The hypercube lock query: the grid (row, column and filter dimension sets, the rows and
        /// columns as member indexes) comes back with the cells the user may not write, each with
        /// its lock code, and what each code means.
        /// </summary>
        public static JObject LockInfo(ModelInstance instance, JObject grid)
        {
            var rows = new JArray();
            var codes = new HashSet<string>();
            foreach (JToken row in grid["rows"])
            {
                var cells = new JArray();
                foreach (JToken column in grid["columns"])
                {
                    var members = Members(grid["rowDimensionSets"], row["c"]).Concat(Members(grid["columnDimensionSets"], column["c"]))
                        .Concat(((JArray)grid["filterDimensionSets"]).SelectMany(s => s["members"].Select(m => Tuple.Create((int)s["dimension"]["typeId"], (string)m["id"]))));
                    string code = HypercubeCell.Read(instance, members.ToList()).Lock;
                    if (code != null)
                    {
                        codes.Add(code);
                        cells.Add(new JObject(new JProperty("c", column["c"]), new JProperty("lockCode", code)));
                    }
                }

                if (cells.Count > 0)
                {
                    rows.Add(new JObject(new JProperty("c", row["c"]), new JProperty("lockedCells", cells)));
                }
            }

            return new JObject(new JProperty(
                "lockedGrid",
                new JObject(
                    new JProperty("grid", grid),
                    new JProperty("lockMappings", new JArray(codes.Select(c => new JObject(new JProperty(c, new JObject(new JProperty("code", c), new JProperty("description", Locks[c]))))))),
                    new JProperty("lockedRows", rows))));
        }

        /// <summary>
        /// The hypercube write: each indexed coordinate's value (a null clears it) is stored in the
        /// model when the user may write every one of them; otherwise nothing is stored and the
        /// answer names the coordinates refused, by lock.
        /// </summary>
        public static JObject Write(ModelInstance instance, JObject request)
        {
            var cells = new List<Tuple<HypercubeCell, double?>>();
            var refused = new Dictionary<string, JArray>();
            foreach (JToken coordinate in request["indexedCoordinates"])
            {
                HypercubeCell cell = HypercubeCell.Read(instance, Members(request["dimensionSets"], coordinate["c"]).ToList());
                string text = (string)coordinate["v"];
                bool number = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
                string code = cell.Lock ?? (text == null || number ? null : "not-a-number");
                if (code != null)
                {
                    if (!refused.ContainsKey(code))
                    {
                        refused[code] = new JArray();
                    }

                    refused[code].Add(coordinate["c"]);
                }

                cells.Add(Tuple.Create(cell, text == null ? null : (double?)value));
            }

            if (refused.Count > 0)
            {
                return new JObject(
                    new JProperty("success", false),
                    new JProperty("errorDetails", new JObject(
                        new JProperty("error", "The values were not written."),
                        new JProperty("errors", new JArray(refused.Select(r => new JObject(
                            new JProperty("error", Locks[r.Key]),
                            new JProperty("code", r.Key),
                            new JProperty("details", new JObject(new JProperty("coordinates", r.Value))))))))));
            }

            foreach (var cell in cells)
            {
                instance.Store(cell.Item1.Version.Id, cell.Item1.Level.Id, cell.Item1.Account.Id, cell.Item1.Month, cell.Item2);
            }

            return new JObject(new JProperty("success", true));
        }

        /// <summary>
        /// Gets the members an indexed coordinate names (an index per dimension set, -1 for none),
        /// as the type id of their dimension and their id.
        /// </summary>
        private static IEnumerable<Tuple<int, string>> Members(JToken dimensionSets, JToken coordinate)
        {
            return coordinate.Select((index, set) => (int)index < 0 ? null : Tuple.Create((int)dimensionSets[set]["dimension"]["typeId"], (string)dimensionSets[set]["members"][(int)index]["id"]))
                .Where(m => m != null);
        }

        /// <summary>
        /// Gets the lines (rows or columns) of an axis: per segment, every combination of one
        /// element of each tier.
        /// </summary>
        private static List<List<Member>> Lines(ModelInstance instance, XElement report, string axisType)
        {
            var lines = new List<List<Member>>();
            foreach (XElement segment in report.Elements("axis").Where(a => (string)a.Attribute("type") == axisType).Elements("segment"))
            {
                IEnumerable<List<Member>> combinations = new[] { new List<Member>() };
                foreach (XElement tier in segment.Elements("tier"))
                {
                    List<Member> members = tier.Elements().Where(e => e.Name == "el" || e.Name == "rollup").Select(e => Member.Read(instance, tier, e)).ToList();
                    combinations = combinations.SelectMany(c => members.Select(m => new List<Member>(c) { m })).ToList();
                }

                lines.AddRange(combinations);
            }

            return lines;
        }

        /// <summary>
        /// Sums the stored values a cell's members select; null when nothing is stored there. Not
        /// valid when an element is not in the model or no account is given.
        /// </summary>
        private static double? Value(ModelInstance instance, List<Member> members, out bool valid)
        {
            Member Of(string type) => members.FirstOrDefault(m => m.Type == type);
            Member accounts = Of("acct");
            Member levels = Of("lvl");
            Member versions = Of("ver");
            Member time = Of(CalendarType);
            valid = accounts != null && members.All(m => m.IsValid);
            if (!valid)
            {
                return null;
            }

            List<ModelNode> versionNodes = versions?.Ids.Select(instance.FindVersion).ToList()
                ?? instance.Versions.SelectMany(v => v.SelfAndDescendants()).Where(v => v.Get("isDefault") == "true").Take(1).ToList();
            List<ModelNode> levelNodes = (levels?.Ids.Select(id => ModelNode.Find(instance.Levels, id)) ?? instance.Levels)
                .SelectMany(l => l.SelfAndDescendants()).Distinct().ToList();
            double? total = null;
            foreach (ModelNode version in versionNodes)
            {
                IEnumerable<ModelPeriod> months = time?.Months ?? instance.VersionMonths(version);
                foreach (ModelNode account in accounts.Ids.Select(id => ModelNode.Find(instance.Accounts, id)))
                {
                    foreach (ModelPeriod month in months)
                    {
                        double? value = instance.Sum(version.Id, levelNodes, account, month);
                        total = value.HasValue ? (total ?? 0) + value.Value : total;
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Builds the coordinates of a row, column or the filters: one per member, naming its
        /// elements as the request did.
        /// </summary>
        private static XElement Coordinates(IEnumerable<Member> members)
        {
            return new XElement(
                "coords",
                members.Select(m => new XElement(
                    "coord",
                    new XAttribute("type", m.Type == CalendarType ? CalculatedCalendarType : m.Type),
                    m.EntityId == null ? null : new XAttribute("entity-id", m.EntityId),
                    m.Elements.Select(e => new XElement("el", e.Attributes())))));
        }

        /// <summary>
        /// The stored value a hypercube cell names, and what keeps the user from writing it.
        /// </summary>
        private sealed class HypercubeCell
        {
            /// <summary>
            /// Gets the version, or null.
            /// </summary>
            public ModelNode Version { get; private set; }

            /// <summary>
            /// Gets the level, or null.
            /// </summary>
            public ModelNode Level { get; private set; }

            /// <summary>
            /// Gets the account, or null.
            /// </summary>
            public ModelNode Account { get; private set; }

            /// <summary>
            /// Gets the period, or null.
            /// </summary>
            public ModelPeriod Month { get; private set; }

            /// <summary>
            /// Gets the lock code, or null when the user may write the cell: as on a sheet, a leaf
            /// account on a level without levels below it, in a planning version that is not locked,
            /// for one of the version's months. Members of other dimensions only name the cell, as in
            /// customReportValues.
            /// </summary>
            public string Lock { get; private set; }

            /// <summary>
            /// Reads a cell from its members (the type id of their dimension and their id; the
            /// type ids are -1 level, -2 account, -3 time and -4 version).
            /// </summary>
            public static HypercubeCell Read(ModelInstance instance, List<Tuple<int, string>> members)
            {
                string[] Ids(int typeId) => members.Where(m => m.Item1 == typeId).Select(m => m.Item2).Distinct().ToArray();
                string[] versions = Ids(-4), levels = Ids(-1), accounts = Ids(-2), times = Ids(-3);
                var cell = new HypercubeCell
                {
                    Version = versions.Length == 1 ? instance.FindVersion(versions[0]) : null,
                    Level = levels.Length == 1 ? ModelNode.Find(instance.Levels, levels[0]) : null,
                    Account = accounts.Length == 1 ? ModelNode.Find(instance.Accounts, accounts[0]) : null,
                    Month = times.Length == 1 ? instance.Calendar.Find(times[0]) : null,
                };
                cell.Lock = new[] { versions, levels, accounts, times }.Any(ids => ids.Length > 1) ? "rollup"
                    : cell.Version == null || cell.Level == null || cell.Account == null || cell.Month == null ? "not-a-cell"
                    : cell.Version.Get("type") == "ACTUALS" || cell.Version.Get("locked") == "true" ? "closed-version"
                    : !cell.Level.IsLeaf || !cell.Account.IsLeaf || !cell.Month.IsMonth ? "rollup"
                    : !instance.VersionMonths(cell.Version).Contains(cell.Month) ? "outside-version"
                    : null;
                return cell;
            }
        }

        /// <summary>
        /// One element of a tier (an element, a time element or a rollup of elements).
        /// </summary>
        private sealed class Member
        {
            /// <summary>
            /// Gets the tier type (acct, lvl, ver, time, cur, dim ...).
            /// </summary>
            public string Type { get; private set; }

            /// <summary>
            /// Gets the tier's entity id (the dimension or attribute), or null.
            /// </summary>
            public string EntityId { get; private set; }

            /// <summary>
            /// Gets the request's el elements of the member.
            /// </summary>
            public List<XElement> Elements { get; private set; }

            /// <summary>
            /// Gets the ids of the elements.
            /// </summary>
            public List<string> Ids { get; private set; }

            /// <summary>
            /// Gets the months a time member covers.
            /// </summary>
            public List<ModelPeriod> Months { get; private set; }

            /// <summary>
            /// Gets a value indicating whether every element is in the model.
            /// </summary>
            public bool IsValid { get; private set; } = true;

            /// <summary>
            /// Reads an el or rollup element of a tier.
            /// </summary>
            public static Member Read(ModelInstance instance, XElement tier, XElement element)
            {
                var member = new Member
                {
                    Type = (string)tier.Attribute("type"),
                    EntityId = (string)tier.Attribute("entity-id"),
                    Elements = element.Name == "rollup" ? element.Elements("el").ToList() : new List<XElement> { element },
                };
                member.Ids = member.Elements.Select(e => (string)e.Attribute("id")).ToList();
                switch (member.Type)
                {
                    case "acct":
                        member.IsValid = member.Ids.All(id => ModelNode.Find(instance.Accounts, id) != null);
                        break;
                    case "lvl":
                        member.IsValid = member.Ids.All(id => ModelNode.Find(instance.Levels, id) != null);
                        break;
                    case "ver":
                        member.IsValid = member.Ids.All(id => instance.FindVersion(id) != null);
                        break;
                    case CalendarType:
                        List<IEnumerable<ModelPeriod>> months = member.Elements.Select(e => TimeMonths(instance.Calendar, e)).ToList();
                        member.IsValid = months.All(m => m != null);
                        member.Months = months.Where(m => m != null).SelectMany(m => m).Distinct().ToList();
                        break;
                }

                return member;
            }

            /// <summary>
            /// Gets the months of a time element: a period by id, a period to date (the months of
            /// the as-of period's enclosing period of the stratum, up to the as-of period's end) or a
            /// timespan (from the start period's first month to the end period's last); null when a
            /// period is not in the calendar.
            /// </summary>
            private static IEnumerable<ModelPeriod> TimeMonths(ModelCalendar calendar, XElement element)
            {
                switch ((string)element.Attribute("complex-type"))
                {
                    case "ptd":
                        {
                            ModelPeriod asOf = calendar.Find((string)element.Attribute("as-of"));
                            string stratum = (string)element.Attribute("stratum-id");
                            ModelPeriod enclosing = asOf == null ? null : calendar.Years.Concat(calendar.Quarters).Concat(calendar.Months)
                                .FirstOrDefault(p => p.StratumId == stratum && p.Start <= asOf.Start && asOf.End <= p.End);
                            return enclosing?.Months.Where(m => m.End <= asOf.End);
                        }

                    case "timespan":
                        {
                            ModelPeriod start = calendar.Find((string)element.Attribute("start"));
                            ModelPeriod end = calendar.Find((string)element.Attribute("end"));
                            return start == null || end == null ? null : calendar.Months.Where(m => m.Start >= start.Start && m.End <= end.End);
                        }

                    default:
                        return calendar.Find((string)element.Attribute("id"))?.Months;
                }
            }
        }
    }
}
