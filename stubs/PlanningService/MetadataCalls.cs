// Stands in for the maker's planning service: the export calls (instances, versions, levels,
// accounts, dimensions, sheets, time, currencies, calendars, attributes, sequence numbers), the
// model version calls and the URL calls, each answered from the served model and the request.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Answers the metadata calls of the XML API.
    /// </summary>
    public static class MetadataCalls
    {
        /// <summary>
        /// exportInstances: the instances the user may use, or only the called one unless
        /// accessibleInstances is asked for.
        /// </summary>
        public static XElement ExportInstances(ApiCall call)
        {
            XElement include = call.Child("include");
            bool all = (bool?)include?.Attribute("accessibleInstances") ?? false;
            string[] permissionsAsked = ((string)include?.Attribute("userPermissions") ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] permissionsHeld = call.User.Get("permissions", string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string defaultCode = call.User.Get("defaultInstance");

            IEnumerable<ModelInstance> instances = all ? ServiceState.Model.InstancesOf(call.User) : new[] { call.Instance };
            // Every instance is reported with passwordExpired and userLocked fixed at false,
            // whatever the user's state. The planning service itself reports those two flags for
            // each user.
            return Responses.Success(
                new XElement(
                    "instances",
                    instances.Select(i => new XElement(
                        "instance",
                        new XAttribute("code", i.Code),
                        new XAttribute("name", i.Get("name", i.Code)),
                        new XAttribute("sessionTimeout", i.Get("sessionTimeout", "60")),
                        new XAttribute("systemCurrency", i.Get("systemCurrency", "USD")),
                        new XAttribute("products", i.Get("products", string.Empty)),
                        new XAttribute("options", i.Get("options", string.Empty)),
                        permissionsAsked.Length == 0 ? null : new XAttribute("userPermissions", string.Join(",", permissionsAsked.Select(p => Responses.Bool(permissionsHeld.Contains(p))))),
                        new XAttribute("passwordExpired", "false"),
                        new XAttribute("userLocked", "false"),
                        i.Code == defaultCode ? new XAttribute("isDefault", "true") : null))));
        }

        /// <summary>
        /// exportVersions: the version tree with folders.
        /// </summary>
        public static XElement ExportVersions(ApiCall call)
        {
            return Responses.Success(
                new XElement("versions", SequenceNumber(call), call.Instance.Versions.Select(VersionElement)));
        }

        /// <summary>
        /// exportLevels: the level tree, cut to the levels a sheet is used on when a sheet is given.
        /// </summary>
        public static XElement ExportLevels(ApiCall call)
        {
            ModelNode sheet = FindSheet(call.Instance, call.ChildAttribute("sheet", "id"));
            HashSet<string> allowed = sheet == null ? null : SheetLevels(call.Instance, sheet);
            return Responses.Success(
                new XElement(
                    "levels",
                    new XAttribute("hasEliminations", "0"),
                    SequenceNumber(call),
                    call.Instance.Levels.Select(l => LevelElement(l, allowed, call.Instance.Get("systemCurrency", "USD"))).Where(e => e != null)));
        }

        /// <summary>
        /// exportAccounts: the account tree, or the accounts of a sheet when a sheet is given.
        /// </summary>
        public static XElement ExportAccounts(ApiCall call)
        {
            ModelNode sheet = FindSheet(call.Instance, call.ChildAttribute("sheet", "id"));
            IEnumerable<ModelNode> roots = sheet == null ? call.Instance.Accounts : SheetAccounts(call.Instance, sheet);
            return Responses.Success(new XElement("accounts", SequenceNumber(call), roots.Select(AccountElement)));
        }

        /// <summary>
        /// exportDimensions: the values of one dimension when options name it, otherwise the
        /// dimensions (filtered by the include's dimensionIDs) with their values.
        /// </summary>
        public static XElement ExportDimensions(ApiCall call)
        {
            string dimensionId = call.ChildAttribute("options", "dimensionId");
            if (!string.IsNullOrEmpty(dimensionId))
            {
                if (!call.Instance.DimensionValues.TryGetValue(dimensionId, out List<ModelNode> values))
                {
                    return Responses.Error("Invalid-argument", "There is no dimension " + dimensionId + ".");
                }

                return Responses.Success(new XElement("dimensionValues", values.Select(v => DimensionValueElement(v))));
            }

            string[] filter = (call.ChildAttribute("include", "dimensionIDs") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<ModelNode> dimensions = call.Instance.Dimensions.Where(d => filter.Length == 0 || filter.Contains(d.Id));
            return Responses.Success(
                new XElement(
                    "dimensions",
                    dimensions.Select((d, index) => new XElement(
                        "dimension",
                        new XAttribute("id", d.Id),
                        new XAttribute("name", d.Name),
                        new XAttribute("seqNo", index + 1),
                        new XAttribute("shortName", d.Get("shortName", d.Name)),
                        call.Instance.DimensionValues[d.Id].Select(v => DimensionValueElement(v))))));
        }

        /// <summary>
        /// exportSecuredDimensions: the dimensions the model marks as secured.
        /// </summary>
        public static XElement ExportSecuredDimensions(ApiCall call)
        {
            return Responses.Success(
                new XElement(
                    "securedDimensions",
                    call.Instance.Dimensions.Where(d => d.Get("secured") == "true").Select(d => new XElement(
                        "dimension",
                        new XAttribute("id", d.Id),
                        new XAttribute("name", d.Name),
                        new XAttribute("type", "CUSTOM_DIMENSION")))));
        }

        /// <summary>
        /// exportSheets: the sheets of a level (or the global assumption sheets when asked for)
        /// that the version can show.
        /// </summary>
        public static XElement ExportSheets(ApiCall call)
        {
            bool global = call.Child("global") != null;
            string levelId = call.ChildAttribute("level", "id");
            ModelNode version = call.Instance.FindVersion(call.ChildAttribute("version", "id"));
            if (version == null)
            {
                return Responses.Error("Invalid-argument", "The version is not known.");
            }

            IEnumerable<ModelNode> sheets = call.Instance.Sheets.Where(s =>
                (s.Get("global") == "true") == global
                && (levelId == null || SheetLevels(call.Instance, s).Contains(levelId))
                && (version.Get("type") != "ACTUALS" || s.Get("availableInActuals", "true") == "true"));
            return Responses.Success(
                new XElement(
                    "sheets",
                    sheets.Select(s => new XElement(
                        s.Get("kind", "standard") + "-sheet",
                        new XAttribute("id", s.Id),
                        new XAttribute("name", s.Name),
                        new XAttribute("description", s.Get("description", string.Empty)),
                        new XAttribute("prefix", s.Get("prefix", string.Empty)),
                        new XAttribute("startInViewByPlanMode", "false")))));
        }

        /// <summary>
        /// exportTime: the standard calendar's strata (year, quarter, month) and periods, limited to
        /// a version's years when a version is given.
        /// </summary>
        public static XElement ExportTime(ApiCall call)
        {
            ModelCalendar calendar = call.Instance.Calendar;
            IEnumerable<ModelPeriod> years = calendar.Years;
            string versionId = call.ChildAttribute("version", "id");
            ModelNode version = versionId == null ? null : call.Instance.FindVersion(versionId);
            if (version != null)
            {
                HashSet<ModelPeriod> months = new HashSet<ModelPeriod>(call.Instance.VersionMonths(version));
                years = years.Where(y => y.Months.Any(months.Contains));
            }

            bool legacy = call.ChildAttribute("options", "includeLegacyInformation") == "1";
            return Responses.Success(
                new XElement(
                    "time",
                    new XAttribute("isCustom", "0"),
                    new XAttribute("calendarId", calendar.Id),
                    SequenceNumber(call),
                    new XElement(
                        "stratum",
                        new XAttribute("code", "year"),
                        new XAttribute("label", "Year"),
                        new XAttribute("shortName", "Yr"),
                        new XAttribute("id", ModelCalendar.YearStratumId),
                        new XAttribute("inUse", 1),
                        new XElement(
                            "stratum",
                            new XAttribute("code", "quarter"),
                            new XAttribute("label", "Quarter"),
                            new XAttribute("shortName", "Qtr"),
                            new XAttribute("id", ModelCalendar.QuarterStratumId),
                            new XAttribute("inUse", 1),
                            new XElement(
                                "stratum",
                                new XAttribute("code", "month"),
                                new XAttribute("label", "Month"),
                                new XAttribute("shortName", "Mo"),
                                new XAttribute("id", ModelCalendar.MonthStratumId),
                                new XAttribute("inUse", 1),
                                new XAttribute("isDefault", 1)))),
                    years.Select(y => PeriodElement(y, legacy))));
        }

        /// <summary>
        /// exportActiveCurrencies: the currencies of the instance.
        /// </summary>
        public static XElement ExportActiveCurrencies(ApiCall call)
        {
            string system = call.Instance.Get("systemCurrency", "USD");
            return Responses.Success(
                new XElement(
                    "currencies",
                    SequenceNumber(call),
                    call.Instance.Source.Element("currencies")?.Elements("currency").Select(c => new XElement(
                        "currency",
                        new XAttribute("id", (string)c.Attribute("id")),
                        new XAttribute("code", (string)c.Attribute("code")),
                        new XAttribute("precision", (string)c.Attribute("precision") ?? "2"),
                        new XAttribute("isReportingCurrency", (string)c.Attribute("code") == system ? "1" : "0"),
                        new XAttribute("description", (string)c.Attribute("description") ?? string.Empty)))));
        }

        /// <summary>
        /// exportCalendar: the instance's calendar.
        /// </summary>
        public static XElement ExportCalendar(ApiCall call)
        {
            return Responses.Success(
                new XElement(
                    "calendars",
                    new XElement(
                        "calendar",
                        new XAttribute("id", call.Instance.Calendar.Id),
                        new XAttribute("isDefault", "true"),
                        new XAttribute("name", call.Instance.Get("calendarName", "Standard")))));
        }

        /// <summary>
        /// exportAttributes: the attributes the model defines, filtered by the include's attributeIDs.
        /// </summary>
        public static XElement ExportAttributes(ApiCall call)
        {
            string[] filter = (call.ChildAttribute("include", "attributeIDs") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<ModelNode> attributes = ModelNode.ReadTree(call.Instance.Source.Element("attributes"), "attribute")
                .Where(a => filter.Length == 0 || filter.Contains(a.Id));
            return Responses.Success(
                new XElement(
                    "attributes",
                    attributes.Select((a, index) => new XElement(
                        "attribute",
                        new XAttribute("id", a.Id),
                        new XAttribute("name", a.Name),
                        new XAttribute("seqNo", index + 1),
                        new XAttribute("type", a.Get("type", string.Empty)),
                        ModelNode.ReadTree(a.Source, "value").Select(AttributeValueElement)))));
        }

        /// <summary>
        /// exportModelElementSequenceNumbers: the sequence number of each kind of model element
        /// (of each dimension for dimensions), which is the model version the exports carry.
        /// </summary>
        public static XElement ExportModelElementSequenceNumbers(ApiCall call)
        {
            int sequence = call.Instance.ModelVersion;
            IEnumerable<XElement> elements = new[] { "ACCOUNT", "LEVEL", "VERSION", "TIME", "CURRENCY" }
                .Select(type => ModelElement("0", sequence, type))
                .Concat(call.Instance.Dimensions.Select(d => ModelElement(d.Id, sequence, "DIMENSION")));
            return Responses.Success(new XElement("modelElements", elements));
        }

        /// <summary>
        /// getModelVersion: the current model version, and whether the caller's matches it.
        /// </summary>
        public static XElement GetModelVersion(ApiCall call)
        {
            string current = call.Instance.ModelVersion.ToString(CultureInfo.InvariantCulture);
            bool matches = string.IsNullOrEmpty(call.CallerModelVersion) || call.CallerModelVersion == current;
            return Responses.Success(
                new XElement(
                    "modelVersion",
                    new XElement("matches", Responses.Bool(matches)),
                    new XElement("currentVersion", current)),
                new XElement("hasMessages", "false"));
        }

        /// <summary>
        /// getModelMessages: the stand-in keeps no model messages.
        /// </summary>
        public static XElement GetModelMessages(ApiCall call)
        {
            return new XElement("response", new XAttribute("success", "true"));
        }

        /// <summary>
        /// getCellExplorerUrl: the address of the page that explains one cell.
        /// </summary>
        public static XElement GetCellExplorerUrl(ApiCall call)
        {
            XElement parameters = call.Child("params");
            string accountId = SheetGrid.AccountId((string)parameters?.Attribute("acctId"));
            string levelId = (string)parameters?.Attribute("levelId");
            string versionId = (string)parameters?.Attribute("versionId") ?? call.ChildAttribute("version", "id");
            if (ModelNode.Find(call.Instance.Accounts, accountId) == null || ModelNode.Find(call.Instance.Levels, levelId) == null || call.Instance.FindVersion(versionId) == null)
            {
                return Responses.Error("Invalid-argument", "The cell is not in the model.");
            }

            string url = PageUrl(call, "cell-explorer", "account", accountId, "level", levelId, "version", versionId,
                "time", (string)parameters.Attribute("timeId"), "rollup", (string)parameters.Attribute("levelRollup"));
            return Responses.Success(new XElement("url", url));
        }

        /// <summary>
        /// getRowDetailsUrl: the address of the page that shows one row.
        /// </summary>
        public static XElement GetRowDetailsUrl(ApiCall call)
        {
            XElement parameters = call.Child("params");
            string accountId = SheetGrid.AccountId((string)parameters?.Attribute("accountId"));
            string levelId = (string)parameters?.Attribute("levelId");
            string versionId = (string)parameters?.Attribute("versionId");
            if (ModelNode.Find(call.Instance.Accounts, accountId) == null || ModelNode.Find(call.Instance.Levels, levelId) == null || call.Instance.FindVersion(versionId) == null)
            {
                return Responses.Error("Invalid-argument", "The row is not in the model.");
            }

            return Responses.Success(new XElement("url", PageUrl(call, "row-details", "account", accountId, "level", levelId, "version", versionId)));
        }

        /// <summary>
        /// getSheetFilterUrl: the address of the page that shows a sheet's filters.
        /// </summary>
        public static XElement GetSheetFilterUrl(ApiCall call)
        {
            string sheetId = call.ChildAttribute("params", "sheetId");
            string versionId = call.ChildAttribute("params", "versionId");
            if (FindSheet(call.Instance, sheetId) == null || call.Instance.FindVersion(versionId) == null)
            {
                return Responses.Error("Invalid-argument", "The sheet is not in the model.");
            }

            return Responses.Success(new XElement("url", PageUrl(call, "sheet-filters", "sheet", sheetId, "version", versionId)));
        }

        /// <summary>
        /// Finds a sheet by id, or null.
        /// </summary>
        public static ModelNode FindSheet(ModelInstance instance, string sheetId)
        {
            return sheetId == null ? null : instance.Sheets.FirstOrDefault(s => s.Id == sheetId);
        }

        /// <summary>
        /// Gets the root accounts a sheet shows (its accounts attribute), or all roots.
        /// </summary>
        public static List<ModelNode> SheetAccounts(ModelInstance instance, ModelNode sheet)
        {
            string[] ids = sheet.Get("accounts", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return ids.Length == 0 ? instance.Accounts : ids.Select(id => ModelNode.Find(instance.Accounts, id)).Where(a => a != null).ToList();
        }

        /// <summary>
        /// Gets the ids of the levels a sheet is used on: the levels its levels attribute names
        /// with all levels below them, or every level.
        /// </summary>
        public static HashSet<string> SheetLevels(ModelInstance instance, ModelNode sheet)
        {
            string[] ids = sheet.Get("levels", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<ModelNode> roots = ids.Length == 0 ? instance.Levels : ids.Select(id => ModelNode.Find(instance.Levels, id)).Where(l => l != null);
            return new HashSet<string>(roots.SelectMany(l => l.SelfAndDescendants()).Select(l => l.Id));
        }

        private static XAttribute SequenceNumber(ApiCall call)
        {
            return new XAttribute("seqNo", call.Instance.ModelVersion);
        }

        private static XElement VersionElement(ModelNode version)
        {
            return new XElement(
                "version",
                new XAttribute("id", version.Id),
                new XAttribute("name", version.Name),
                version.Get("description") == null ? null : new XAttribute("description", version.Get("description")),
                new XAttribute("type", version.Get("type", "PLANNING")),
                version.Get("isDefault") == "true" ? new XAttribute("isDefault", "true") : null,
                version.Get("start") == null ? null : new XAttribute("startVersion", version.Get("start")),
                version.Get("start") == null ? null : new XAttribute("startScroll", version.Get("start")),
                version.Get("end") == null ? null : new XAttribute("endVersion", version.Get("end")),
                version.Children.Select(VersionElement));
        }

        private static XElement LevelElement(ModelNode level, HashSet<string> allowed, string systemCurrency)
        {
            List<XElement> children = level.Children.Select(c => LevelElement(c, allowed, systemCurrency)).Where(e => e != null).ToList();
            if (allowed != null && !allowed.Contains(level.Id) && children.Count == 0)
            {
                return null;
            }

            return new XElement(
                "level",
                new XAttribute("id", level.Id),
                new XAttribute("name", level.Name),
                new XAttribute("code", level.Code),
                new XAttribute("shortName", level.Get("shortName", level.Code)),
                new XAttribute("currency", level.Get("currency", systemCurrency)),
                level.Parent == null ? new XAttribute("isTopLevelHierarchy", "true") : null,
                children.Count > 0 ? new XAttribute("hasChildren", "true") : null,
                children);
        }

        private static XElement AccountElement(ModelNode account)
        {
            return new XElement(
                "account",
                new XAttribute("id", account.Id),
                new XAttribute("code", account.Code),
                new XAttribute("name", account.Name),
                new XAttribute("accountTypeCode", account.Get("type", "GL")),
                new XAttribute("dataEntryType", "STANDARD"),
                new XAttribute("decimalPrecision", account.Get("precision", "0")),
                account.Parent == null ? new XAttribute("isTopLevelHierarchy", "true") : null,
                account.Children.Select(AccountElement));
        }

        private static XElement DimensionValueElement(ModelNode value)
        {
            return new XElement(
                "dimensionValue",
                new XAttribute("id", value.Id),
                new XAttribute("name", value.Name),
                new XAttribute("code", value.Code),
                new XAttribute("isDefault", Responses.Bool(value.Get("isDefault") == "true")),
                value.Parent == null ? new XAttribute("isTopLevelHierarchy", "true") : null,
                value.Children.Select(DimensionValueElement));
        }

        private static XElement AttributeValueElement(ModelNode value)
        {
            return new XElement(
                "attributeValue",
                new XAttribute("id", value.Id),
                new XAttribute("name", value.Name),
                new XAttribute("code", value.Code),
                new XAttribute("isUncategorized", "0"),
                value.Children.Select(AttributeValueElement));
        }

        private static XElement ModelElement(string id, int sequence, string type)
        {
            return new XElement("modelElement", new XAttribute("id", id), new XAttribute("seqNo", sequence), new XAttribute("type", type));
        }

        private static XElement PeriodElement(ModelPeriod period, bool legacy)
        {
            return new XElement(
                "period",
                new XAttribute("code", period.Code),
                new XAttribute("label", period.Label),
                new XAttribute("shortName", period.ShortName),
                new XAttribute("stratumId", period.StratumId),
                period.IsMonth ? new XAttribute("timeslot", period.Timeslot) : null,
                new XAttribute("encodedTimePeriod", (period.IsMonth ? "m" : period.StratumId == ModelCalendar.QuarterStratumId ? "q" : "y") + period.Id.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("id", period.Id),
                new XAttribute("start", period.Start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                new XAttribute("end", period.End.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                legacy ? new XAttribute("legacySheetTimeId", period.Code) : null,
                period.Children.Select(c => PeriodElement(c, legacy)));
        }

        private static string PageUrl(ApiCall call, string page, params string[] pairs)
        {
            var query = new List<string> { "instance=" + Uri.EscapeDataString(call.Instance.Code) };
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (!string.IsNullOrEmpty(pairs[i + 1]))
                {
                    query.Add(pairs[i] + "=" + Uri.EscapeDataString(pairs[i + 1]));
                }
            }

            query.Add("ticket=" + (call.Ticket ?? ServiceState.Tickets.Issue(call.User)));

            return call.BaseAddress + "app/" + page + "?" + string.Join("&", query);
        }
    }
}
