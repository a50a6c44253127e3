// Stands in for the maker's planning service: the excelPlanning call (sheet structure, data, view
// state, keep-alive and the updates of values), answered from and applied to the served model.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Answers the excelPlanning calls.
    /// </summary>
    public static class SheetCalls
    {
        /// <summary>
        /// excelPlanning: requesttype S (structure), D (data), P+VS (view state) or A (the sheet
        /// API: keep-alive, cell updates, formula access and the commit of a change list).
        /// </summary>
        public static XElement ExcelPlanning(ApiCall call)
        {
            XElement sheetElement = call.Child("sheet");
            ModelNode sheet = MetadataCalls.FindSheet(call.Instance, (string)sheetElement?.Attribute("id"));
            if (sheet == null)
            {
                return Responses.Error("Invalid-argument", "The sheet is not known.");
            }

            ModelNode version = call.Instance.FindVersion(call.ChildAttribute("version", "id"));
            if (version == null)
            {
                return Responses.Error("Invalid-argument", "The version is not known.");
            }

            if (sheet.Get("kind") == "cube")
            {
                return CubeSheetCalls.ExcelPlanning(call, sheet, version);
            }

            string levelId = (string)call.Child("filters")?.Element("levels")?.Element("level")?.Attribute("id");
            ModelNode level = ModelNode.Find(call.Instance.Levels, levelId);
            if (level == null || !MetadataCalls.SheetLevels(call.Instance, sheet).Contains(level.Id))
            {
                return Responses.Error("Invalid-argument", "The sheet is not used on the level.");
            }

            int serial = call.Instance.SheetSerial(sheet.Id);
            if ((string)sheetElement.Attribute("tickleOnly") == "true")
            {
                // The keep-alive confirms that the sheet, version and level are still there.
                return Responses.Success(new XElement("tickleResult", "tickleOk"));
            }

            if (sheet.Get("kind") == "modeled")
            {
                return ModeledSheetCalls.ExcelPlanning(call, sheet, version, level, serial);
            }

            string accountId = (string)sheetElement.Attribute("accountid");
            var grid = new SheetGrid(
                call.Instance,
                sheet,
                version,
                level,
                (string)sheetElement.Attribute("useOnlyLevel") == "true",
                string.IsNullOrEmpty(accountId) || accountId.StartsWith("-", StringComparison.Ordinal) ? null : accountId,
                (string)sheetElement.Attribute("resetToDefault") == "true" ? null : call.Child("view-state"));

            string userId = call.User.Id;
            switch ((string)sheetElement.Attribute("requesttype") ?? "S")
            {
                case "S":
                case "D":
                    lock (ServiceState.Unsaved)
                    {
                        // A load starts again from the stored values and splits; the add-in sends its edits again.
                        ServiceState.Unsaved.Remove(UnsavedKey(call, grid));
                        call.Instance.Splits.Drop(UnsavedKey(call, grid));
                    }

                    grid.Splits.AddRange(call.Instance.Splits.Rows(UnsavedKey(call, grid), grid));
                    return Responses.Success(grid.SheetElement(serial, userId));
                case "P+VS":
                    return Responses.Success(new XElement("Sheet", grid.SheetAttributes(serial, userId), grid.ViewStateElement()));
                case "A":
                    return Update(call, grid, sheet, serial, userId);
                default:
                    return Responses.Error("Invalid-argument", "The request type is not known.");
            }
        }

        private static XElement Update(ApiCall call, SheetGrid grid, ModelNode sheet, int serial, string userId)
        {
            XElement upload = call.Child("client-upload-data");
            if (upload != null)
            {
                return Commit(call, grid, sheet, upload, userId);
            }

            string json = call.Child("requestJSON")?.Value;
            if (string.IsNullOrWhiteSpace(json))
            {
                return Responses.Error("Invalid-argument", "The sheet request holds no change.");
            }

            JObject request = JObject.Parse(json);
            string action = (string)request["action"];
            var cells = (request["cells"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            grid.Splits.AddRange(call.Instance.Splits.Rows(UnsavedKey(call, grid), grid));
            switch (action)
            {
                case "cvUpdate":
                    return UpdateCells(call, grid, sheet, cells, userId);
                case "addSplit":
                    return AddSplit(call, grid, sheet, grid.FindRow((string)cells.FirstOrDefault()?["coordinate"]?["row"]), (string)request["args"]?["label"], userId);
                case "deleteSplit":
                    return DeleteSplit(call, grid, sheet, grid.FindRow((string)request["parameters"]?.FirstOrDefault()?["slotId"]?["rowId"]), userId);
                case "formulaAccess":
                    {
                        // The model keeps values only, so a cell's formula is its value.
                        var results = new JArray(cells.Select(c =>
                        {
                            ModelNode row = grid.FindRow((string)c["coordinate"]?["row"]);
                            ModelPeriod column = grid.FindColumn((string)c["coordinate"]?["column"]);
                            return row == null || column == null ? string.Empty : SheetGrid.Format(grid.Value(row, column));
                        }));
                        return Feeder(grid, call.Instance.SheetSerial(sheet.Id), userId, new JObject(new JProperty("results", results)));
                    }

                default:
                    // splitRow changes rows, which a grid that cannot be edited (a rollup level or a
                    // closed version) refuses; a standard sheet's rows are split by addSplit.
                    if (!grid.Editable)
                    {
                        return Responses.Error("show-message", "The sheet cannot be edited for this version and level.");
                    }

                    return Responses.Error("show-message", "Sheet control save failed: the rows of this sheet cannot be split.");
            }
        }

        private static XElement AddSplit(ApiCall call, SheetGrid grid, ModelNode sheet, ModelNode row, string label, string userId)
        {
            // On a split row, the new split goes to the split's account.
            ModelNode account = AccountSplits.IsSplit(row) ? row.Parent : row;
            if (!grid.Editable)
            {
                return Responses.Error("show-message", "The sheet cannot be edited for this version and level.");
            }

            if (account == null || !account.IsLeaf)
            {
                return Responses.Error("show-message", "Sheet control save failed: only an account without accounts below it can be split.");
            }

            ModelNode split;
            lock (ServiceState.Unsaved)
            {
                // The first split of an account takes over its values, later ones start blank.
                Dictionary<string, double?> unsaved = Unsaved(UnsavedKey(call, grid), grid.Edits);
                bool first = !grid.Splits.Any(s => s.Parent == account);
                grid.Splits.Add(split = call.Instance.Splits.Add(UnsavedKey(call, grid), grid, account, label));
                foreach (ModelPeriod month in first ? call.Instance.VersionMonths(grid.Version) : new List<ModelPeriod>())
                {
                    grid.Edits[ModelInstance.Key(grid.Version.Id, grid.Level.Id, split.Id, month)] = unsaved[ModelInstance.Key(grid.Version.Id, grid.Level.Id, split.Id, month)] = grid.Value(account, month);
                }

                grid.SumSplits();
            }

            // The new split's cells with values, then its account's and those above it.
            var command = new JObject(new JProperty("name", "addSplit"), new JProperty("args", new JObject(new JProperty("id", split.Id), new JProperty("label", split.Name))));
            var results = new JArray(grid.Columns.Where(c => grid.Value(split, c).HasValue).Select(c => grid.Cell(split, c)).Concat(grid.RowCells(account)));
            return Feeder(grid, call.Instance.SheetSerial(sheet.Id), userId, new JObject(new JProperty("results", new JObject(new JProperty("command", new JArray(command)), new JProperty("cells", results)))));
        }

        private static XElement DeleteSplit(ApiCall call, SheetGrid grid, ModelNode sheet, ModelNode split, string userId)
        {
            if (!grid.Editable)
            {
                return Responses.Error("show-message", "The sheet cannot be edited for this version and level.");
            }

            if (!AccountSplits.IsSplit(split))
            {
                return Responses.Error("show-message", "Sheet control save failed: the split is not known.");
            }

            lock (ServiceState.Unsaved)
            {
                // The account left without splits keeps the values it had.
                Unsaved(UnsavedKey(call, grid), grid.Edits);
                call.Instance.Splits.Delete(UnsavedKey(call, grid), split);
                grid.Splits.Remove(split);
                grid.SumSplits();
            }

            var command = new JObject(new JProperty("name", "deleteSplit"), new JProperty("args", new JObject(new JProperty("id", split.Id))));
            var results = new JObject(new JProperty("command", new JArray(command)), new JProperty("cells", new JArray(grid.RowCells(split.Parent))));
            return Feeder(grid, call.Instance.SheetSerial(sheet.Id), userId, new JObject(new JProperty("success", true), new JProperty("results", results)));
        }

        private static XElement UpdateCells(ApiCall call, SheetGrid grid, ModelNode sheet, List<JObject> cells, string userId)
        {
            if (!grid.Editable)
            {
                return Responses.Error("show-message", "The sheet cannot be edited for this version and level.");
            }

            var changes = new List<Tuple<ModelNode, ModelPeriod, double?>>();
            foreach (JObject cell in cells)
            {
                ModelNode row = grid.FindRow((string)cell["coordinate"]?["row"]);
                ModelPeriod column = grid.FindColumn((string)cell["coordinate"]?["column"]);
                if (row == null || column == null || !row.IsLeaf || !column.IsMonth || grid.Splits.Any(s => s.Parent == row))
                {
                    return Responses.Error("show-message", "The cell cannot be edited.");
                }

                if (!TryParseValue(cell["value"]?["value"], out double? value))
                {
                    return Responses.Error("show-message", "The value is not a number.");
                }

                changes.Add(Tuple.Create(row, column, value));
            }

            lock (ServiceState.Unsaved)
            {
                Dictionary<string, double?> unsaved = Unsaved(UnsavedKey(call, grid), grid.Edits);
                foreach (var change in changes)
                {
                    grid.Edits[ModelInstance.Key(grid.Version.Id, grid.Level.Id, change.Item1.Id, change.Item2)] = unsaved[ModelInstance.Key(grid.Version.Id, grid.Level.Id, change.Item1.Id, change.Item2)] = change.Item3;
                }

                grid.SumSplits();
            }

            var results = new JArray(changes.Select(c => c.Item1).Distinct().SelectMany(grid.RowCells));
            return Feeder(grid, call.Instance.SheetSerial(sheet.Id), userId, new JObject(new JProperty("results", results)));
        }

        private static XElement Commit(ApiCall call, SheetGrid grid, ModelNode sheet, XElement upload, string userId)
        {
            var changes = new List<Tuple<string, string, ModelPeriod, double?>>();
            var splits = new List<Tuple<string, string, string, XElement>>();
            foreach (XElement row in upload.Elements("row"))
            {
                string levelId = (string)row.Attribute("plan");
                ModelNode level = string.IsNullOrEmpty(levelId) ? grid.Level : ModelNode.Find(call.Instance.Levels, levelId);
                ModelNode account = grid.FindRow((string)row.Attribute("acct-id"));
                if (level == null || account == null || !account.IsLeaf || !grid.Editable || (level != grid.Level && !level.IsLeaf))
                {
                    return Responses.Error("show-message", "Sheet control save failed: the row cannot be edited.");
                }

                // A split row names a new split of the account by a negative id, a committed one by its own.
                string rowId = account.Id;
                string splitId = (string)row.Attribute("acct-split-id");
                if (!string.IsNullOrEmpty(splitId))
                {
                    rowId = call.Instance.Splits.CommitRowId(grid.Version.Id, level.Id, account.Id, splitId);
                    if (rowId == null)
                    {
                        return Responses.Error("show-message", "Sheet control save failed: the split is not known.");
                    }

                    splits.Add(Tuple.Create(level.Id, account.Id, rowId, row));
                }

                foreach (XElement slot in row.Element("slot-data")?.Elements("slot") ?? Enumerable.Empty<XElement>())
                {
                    int timeslot = (int?)slot.Attribute("number") ?? -1;
                    ModelPeriod month = grid.Months.FirstOrDefault(m => m.Timeslot == timeslot);
                    if (month == null || !TryParseValue((string)slot.Attribute("cv"), out double? value))
                    {
                        return Responses.Error("show-message", "Sheet control save failed: a value is outside the sheet or not a number.");
                    }

                    changes.Add(Tuple.Create(level.Id, rowId, month, value));
                }
            }

            foreach (var split in splits)
            {
                call.Instance.Splits.Commit(grid.Version.Id, split.Item1, split.Item2, split.Item3, (string)split.Item4.Attribute("acct-split-label"), (string)split.Item4.Attribute("delete") == "yes");
            }

            foreach (var change in changes)
            {
                call.Instance.Store(grid.Version.Id, change.Item1, change.Item2, change.Item3, change.Item4);
            }

            foreach (var account in splits.Select(s => Tuple.Create(s.Item1, s.Item2)).Distinct())
            {
                call.Instance.Splits.StoreSums(grid.Version.Id, account.Item1, account.Item2);
            }

            lock (ServiceState.Unsaved)
            {
                ServiceState.Unsaved.Remove(UnsavedKey(call, grid));
                call.Instance.Splits.Drop(UnsavedKey(call, grid));
            }

            call.Instance.RaiseSheetSerial(sheet.Id);
            return Responses.Success(new XElement("Sheet", grid.SheetAttributes(call.Instance.SheetSerial(sheet.Id), userId)));
        }

        /// <summary>
        /// Gets the user's unsaved values of a sheet (by <paramref name="unsavedKey"/>) and counts them
        /// in <paramref name="edits"/>: the cells of the earlier updates count until Submit commits
        /// them. Call it under the lock of <see cref="ServiceState.Unsaved"/>.
        /// </summary>
        internal static Dictionary<string, double?> Unsaved(string unsavedKey, IDictionary<string, double?> edits)
        {
            if (!ServiceState.Unsaved.TryGetValue(unsavedKey, out Dictionary<string, double?> unsaved))
            {
                ServiceState.Unsaved[unsavedKey] = unsaved = new Dictionary<string, double?>();
            }

            foreach (var edit in unsaved)
            {
                edits[edit.Key] = edit.Value;
            }

            return unsaved;
        }

        private static string UnsavedKey(ApiCall call, SheetGrid grid)
        {
            return string.Join("|", call.User.Id, call.Instance.Code, grid.Sheet.Id, grid.Version.Id, grid.Level.Id);
        }

        internal static XElement Feeder(SheetGrid grid, int serial, string userId, JObject feeder)
        {
            return Responses.Success(
                new XElement(
                    "Sheet",
                    grid.SheetAttributes(serial, userId),
                    new XElement("feeder", new XCData(feeder.ToString(Newtonsoft.Json.Formatting.None)))));
        }

        internal static bool TryParseValue(JToken token, out double? value)
        {
            value = null;
            if (token == null || token.Type == JTokenType.Null)
            {
                return true;
            }

            if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
            {
                value = (double)token;
                return true;
            }

            return TryParseValue((string)token, out value);
        }

        internal static bool TryParseValue(string text, out double? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                value = number;
                return true;
            }

            return false;
        }
    }
}
