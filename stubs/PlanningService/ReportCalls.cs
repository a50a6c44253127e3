// Stands in for the maker's planning service: the customReportValues call (the values of a report
// grid of row, column and filter axes), computed from the served model.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Answers the report value calls.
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
