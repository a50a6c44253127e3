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
                        // A load starts again from the stored values; the add-in sends its edits again.
                        ServiceState.Unsaved.Remove(UnsavedKey(call, grid));
                    }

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
            switch (action)
            {
                case "cvUpdate":
                    return UpdateCells(call, grid, sheet, cells, userId);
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
                    // addSplit, deleteSplit and splitRow change rows, which a grid that cannot be
                    // edited (a rollup level or a closed version) refuses; the model has no account
                    // splits.
                    if (!grid.Editable)
                    {
                        return Responses.Error("show-message", "The sheet cannot be edited for this version and level.");
                    }

                    return Responses.Error("show-message", "Sheet control save failed: this planning service keeps no account splits.");
            }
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
                if (row == null || column == null || !row.IsLeaf || !column.IsMonth)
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
                // The cells of the earlier updates count until Submit commits them.
                if (!ServiceState.Unsaved.TryGetValue(UnsavedKey(call, grid), out Dictionary<string, double?> unsaved))
                {
                    ServiceState.Unsaved[UnsavedKey(call, grid)] = unsaved = new Dictionary<string, double?>();
                }

                foreach (var change in changes)
                {
                    unsaved[ModelInstance.Key(grid.Version.Id, grid.Level.Id, change.Item1.Id, change.Item2)] = change.Item3;
                }

                foreach (var edit in unsaved)
                {
                    grid.Edits[edit.Key] = edit.Value;
                }
            }

            var results = new JArray(changes.Select(c => c.Item1).Distinct().SelectMany(grid.RowCells));
            return Feeder(grid, call.Instance.SheetSerial(sheet.Id), userId, new JObject(new JProperty("results", results)));
        }

        private static XElement Commit(ApiCall call, SheetGrid grid, ModelNode sheet, XElement upload, string userId)
        {
            var changes = new List<Tuple<string, ModelNode, ModelPeriod, double?>>();
            foreach (XElement row in upload.Elements("row"))
            {
                if (!string.IsNullOrEmpty((string)row.Attribute("acct-split-id")) || row.Attribute("delete") != null)
                {
                    return Responses.Error("show-message", "Sheet control save failed: this planning service keeps no account splits.");
                }

                string levelId = (string)row.Attribute("plan");
                ModelNode level = string.IsNullOrEmpty(levelId) ? grid.Level : ModelNode.Find(call.Instance.Levels, levelId);
                ModelNode account = grid.FindRow((string)row.Attribute("acct-id"));
                if (level == null || account == null || !account.IsLeaf || !grid.Editable || (level != grid.Level && !level.IsLeaf))
                {
                    return Responses.Error("show-message", "Sheet control save failed: the row cannot be edited.");
                }

                foreach (XElement slot in row.Element("slot-data")?.Elements("slot") ?? Enumerable.Empty<XElement>())
                {
                    int timeslot = (int?)slot.Attribute("number") ?? -1;
                    ModelPeriod month = grid.Months.FirstOrDefault(m => m.Timeslot == timeslot);
                    if (month == null || !TryParseValue((string)slot.Attribute("cv"), out double? value))
                    {
                        return Responses.Error("show-message", "Sheet control save failed: a value is outside the sheet or not a number.");
                    }

                    changes.Add(Tuple.Create(level.Id, account, month, value));
                }
            }

            foreach (var change in changes)
            {
                call.Instance.Store(grid.Version.Id, change.Item1, change.Item2.Id, change.Item3, change.Item4);
            }

            lock (ServiceState.Unsaved)
            {
                ServiceState.Unsaved.Remove(UnsavedKey(call, grid));
            }

            call.Instance.RaiseSheetSerial(sheet.Id);
            return Responses.Success(new XElement("Sheet", grid.SheetAttributes(call.Instance.SheetSerial(sheet.Id), userId)));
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
