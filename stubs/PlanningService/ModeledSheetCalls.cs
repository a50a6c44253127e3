// Stands in for the maker's planning service: the excelPlanning call on a modeled sheet (its
// structure and data, the changes of its records and their commit), answered from and applied to
// the sheet's records.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Answers the excelPlanning calls on a modeled sheet.
    /// </summary>
    public static class ModeledSheetCalls
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// The stored records of each modeled sheet, read from the model at first use.
        /// </summary>
        private static readonly Dictionary<ModelNode, List<ModeledRecord>> Stored = new Dictionary<ModelNode, List<ModeledRecord>>();

        /// <summary>
        /// Each user's records with the changes not yet submitted, by user, instance, sheet,
        /// version and level: a row change or cell update makes them, a sheet load or a commit drops them.
        /// </summary>
        private static readonly Dictionary<string, List<ModeledRecord>> Unsaved = new Dictionary<string, List<ModeledRecord>>();

        /// <summary>
        /// excelPlanning on a modeled sheet, whose sheet, version and level the caller checked.
        /// </summary>
        public static XElement ExcelPlanning(ApiCall call, ModelNode sheet, ModelNode version, ModelNode level, int serial)
        {
            XElement sheetElement = call.Child("sheet");
            var grid = new SheetGrid(call.Instance, sheet, version, level, false, null, (string)sheetElement.Attribute("resetToDefault") == "true" ? null : call.Child("view-state"));
            string key = string.Join("|", call.User.Id, call.Instance.Code, sheet.Id, version.Id, level.Id);
            lock (Sync)
            {
                switch ((string)sheetElement.Attribute("requesttype") ?? "S")
                {
                    case "S":
                    case "D":
                        // A load starts again from the stored records; the add-in sends its changes again.
                        Unsaved.Remove(key);
                        return Responses.Success(new ModeledSheet(grid, call.Instance, Records(call.Instance, grid, key)).SheetElement(serial, call.User.Id));
                    case "P+VS":
                        return Responses.Success(new XElement("Sheet", grid.SheetAttributes(serial, call.User.Id), grid.ViewStateElement()));
                    case "A":
                        var modeled = new ModeledSheet(grid, call.Instance, Records(call.Instance, grid, key));
                        XElement upload = call.Child("client-upload-data");
                        if (upload != null)
                        {
                            return Commit(call, modeled, upload, key);
                        }

                        string json = call.Child("requestJSON")?.Value;
                        XElement answer = string.IsNullOrWhiteSpace(json)
                            ? Responses.Error("Invalid-argument", "The sheet request holds no change.")
                            : Update(call, modeled, JObject.Parse(json));
                        if ((string)answer.Attribute("success") == "true")
                        {
                            Unsaved[key] = modeled.Records;
                        }

                        return answer;
                    default:
                        return Responses.Error("Invalid-argument", "The request type is not known.");
                }
            }
        }

        private static List<ModeledRecord> Records(ModelInstance instance, SheetGrid grid, string key)
        {
            // A copy, which a change that is refused leaves behind.
            IEnumerable<ModeledRecord> records = key != null && Unsaved.TryGetValue(key, out List<ModeledRecord> unsaved)
                ? unsaved
                : StoredRecords(instance, grid.Sheet).Where(r => r.VersionId == grid.Version.Id && r.LevelId == grid.Level.Id);
            return records.Select(r => r.Clone()).ToList();
        }

        private static List<ModeledRecord> StoredRecords(ModelInstance instance, ModelNode sheet)
        {
            if (!Stored.TryGetValue(sheet, out List<ModeledRecord> records))
            {
                Stored[sheet] = records = ModeledRecord.Read(instance, sheet);
            }

            return records;
        }

        private static XElement Update(ApiCall call, ModeledSheet sheet, JObject request)
        {
            string action = (string)request["action"];
            var cells = (request["cells"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (action == "formulaAccess")
            {
                // The records keep values only, so a cell's formula is its value.
                return Feeder(call, sheet, new JObject(new JProperty("results", new JArray(cells.Select(c =>
                {
                    ModeledRecord record = sheet.FindRecord((string)c["coordinate"]?["row"]);
                    ModelPeriod column = sheet.Grid.FindColumn((string)c["coordinate"]?["column"]);
                    return column == null || (record == null && (string)c["coordinate"]?["row"] != sheet.TotalRowId) ? string.Empty : SheetGrid.Format(sheet.Value(record, column));
                })))));
            }

            if (!sheet.Grid.Editable)
            {
                return Responses.Error("show-message", "The sheet cannot be edited for this version and level.");
            }

            string rowId = (string)(cells.FirstOrDefault()?["coordinate"]?["row"] ?? request["parameters"]?[0]?["slotId"]?["rowId"]);
            ModeledRecord row = sheet.FindRecord(rowId);
            switch (action)
            {
                case "cvUpdate":
                    return UpdateCells(call, sheet, cells);
                case "addSplit":
                    {
                        // A new record goes to the end of the sheet, whichever of its rows it is added from.
                        if (row == null && rowId != sheet.TotalRowId)
                        {
                            return Responses.Error("show-message", "The row is not on the sheet.");
                        }

                        ModeledRecord added = NewRecord(sheet, 0, (string)request["args"]?["label"]);
                        sheet.Dimensions.ForEach(d => added.Dimensions[d.Id] = sheet.DefaultValue(d));
                        return Feeder(call, sheet, RowChange("addSplit", sheet, added, sheet.TotalRowId, sheet.DimensionCells(added)));
                    }

                case "splitRow":
                    {
                        if (row == null)
                        {
                            return Responses.Error("show-message", "The row cannot be split.");
                        }

                        // A record that splits another, and is not split itself, adds a record beside it.
                        ModeledRecord parent = row.ParentId != 0 && !sheet.Children(row).Any() ? sheet.Records.First(r => r.Id == row.ParentId) : row;
                        ModeledRecord split = NewRecord(sheet, parent.Id, string.Empty);
                        foreach (var dimension in row.Dimensions)
                        {
                            split.Dimensions[dimension.Key] = dimension.Value;
                        }

                        return Feeder(call, sheet, RowChange("splitRow", sheet, split, parent.RowId, sheet.DimensionCells(split)));
                    }

                case "deleteSplit":
                    {
                        if (row == null)
                        {
                            return Responses.Error("show-message", "The row cannot be deleted.");
                        }

                        var deleted = new HashSet<int>(Below(sheet, row).Select(r => r.Id));
                        sheet.Records.RemoveAll(r => deleted.Contains(r.Id));
                        ModeledRecord parent = sheet.Records.FirstOrDefault(r => r.Id == row.ParentId);
                        return Feeder(call, sheet, RowChange("deleteSplit", sheet, row, parent?.RowId ?? sheet.TotalRowId, sheet.RowCells(parent)));
                    }

                default:
                    return Responses.Error("show-message", "The sheet does not know the change " + action + ".");
            }
        }

        private static XElement UpdateCells(ApiCall call, ModeledSheet sheet, List<JObject> cells)
        {
            var changed = new List<ModeledRecord>();
            foreach (JObject cell in cells)
            {
                ModeledRecord record = sheet.FindRecord((string)cell["coordinate"]?["row"]);
                string columnId = (string)cell["coordinate"]?["column"];
                ModelPeriod column = sheet.Grid.FindColumn(columnId);
                ModelNode dimension = sheet.Dimensions.FirstOrDefault(d => ModeledSheet.DimensionPrefix + d.Id == columnId);
                if (record == null || (dimension == null && (column == null || !column.IsMonth || sheet.Children(record).Any())))
                {
                    return Responses.Error("show-message", "The cell cannot be edited.");
                }

                string text = (string)cell["value"]?["value"];
                if (dimension != null && !TrySetDimension(sheet, record, dimension, text, out string refused))
                {
                    return Responses.Error("show-message", refused);
                }

                if (column != null && !SetAmount(record, column, text))
                {
                    return Responses.Error("show-message", "The value is not a number.");
                }

                changed.Add(record);
            }

            var results = new JArray(changed.Distinct().SelectMany(r => sheet.DimensionCells(r).Concat(sheet.RowCells(r))));
            return Feeder(call, sheet, new JObject(new JProperty("results", results)));
        }

        private static XElement Commit(ApiCall call, ModeledSheet sheet, XElement upload, string key)
        {
            // The commit applies the uploaded rows to a copy of the stored records, which replaces
            // them only when every row can be stored.
            List<ModeledRecord> stored = StoredRecords(call.Instance, sheet.Grid.Sheet);
            var copy = new ModeledSheet(sheet.Grid, call.Instance, Records(call.Instance, sheet.Grid, null));
            int nextId = stored.Select(r => r.Id).DefaultIfEmpty(0).Max() + 1;
            foreach (XElement row in upload.Elements("row"))
            {
                int.TryParse((string)row.Attribute("acct-split-id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id);
                int.TryParse((string)row.Attribute("parent-acct-split-id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parentId);
                string levelId = (string)row.Attribute("plan");
                ModeledRecord record = copy.Records.FirstOrDefault(r => r.Id == id && id > 0);
                bool delete = (string)row.Attribute("delete") == "yes";
                bool added = id < 0 && !delete && (parentId == 0 || copy.Records.Any(r => r.Id == parentId));
                if (!sheet.Grid.Editable || (string)row.Attribute("acct-id") != sheet.Account.Id || (!string.IsNullOrEmpty(levelId) && levelId != sheet.Grid.Level.Id) || (record == null && !added))
                {
                    return Responses.Error("show-message", "Sheet control save failed: the row is not a record of the sheet.");
                }

                if (delete)
                {
                    var deleted = new HashSet<int>(Below(copy, record).Select(r => r.Id));
                    copy.Records.RemoveAll(r => deleted.Contains(r.Id));
                    continue;
                }

                if (added)
                {
                    record = new ModeledRecord { Id = nextId++, ParentId = parentId, VersionId = sheet.Grid.Version.Id, LevelId = sheet.Grid.Level.Id, Label = (string)row.Attribute("acct-split-label") ?? string.Empty };
                    copy.Records.Add(record);
                    sheet.Dimensions.ForEach(d => record.Dimensions[d.Id] = sheet.DefaultValue(d));
                }

                foreach (ModelNode dimension in sheet.Dimensions.Where(d => row.Attribute(ModeledSheet.DimensionPrefix + d.Id) != null))
                {
                    if (!TrySetDimension(sheet, record, dimension, (string)row.Attribute(ModeledSheet.DimensionPrefix + dimension.Id), out string refused))
                    {
                        return Responses.Error("show-message", refused);
                    }
                }

                foreach (XElement slot in row.Element("slot-data")?.Elements("slot") ?? Enumerable.Empty<XElement>())
                {
                    int timeslot = (int?)slot.Attribute("number") ?? -1;
                    ModelPeriod month = sheet.Grid.Months.FirstOrDefault(m => m.Timeslot == timeslot);
                    if (month == null || !SetAmount(record, month, (string)slot.Attribute("cv")))
                    {
                        return Responses.Error("show-message", "Sheet control save failed: a value is outside the sheet or not a number.");
                    }
                }
            }

            stored.RemoveAll(r => r.VersionId == sheet.Grid.Version.Id && r.LevelId == sheet.Grid.Level.Id);
            stored.AddRange(copy.Records);
            Unsaved.Remove(key);
            call.Instance.RaiseSheetSerial(sheet.Grid.Sheet.Id);
            return Responses.Success(new XElement("Sheet", sheet.Grid.SheetAttributes(call.Instance.SheetSerial(sheet.Grid.Sheet.Id), call.User.Id)));
        }

        private static ModeledRecord NewRecord(ModeledSheet sheet, int parentId, string label)
        {
            var record = new ModeledRecord
            {
                Id = Math.Min(0, sheet.Records.Select(r => r.Id).DefaultIfEmpty(0).Min()) - 1,
                ParentId = parentId,
                VersionId = sheet.Grid.Version.Id,
                LevelId = sheet.Grid.Level.Id,
                Label = label ?? string.Empty,
            };
            sheet.Records.Add(record);
            return record;
        }

        private static IEnumerable<ModeledRecord> Below(ModeledSheet sheet, ModeledRecord record)
        {
            return new[] { record }.Concat(sheet.Children(record).SelectMany(c => Below(sheet, c)));
        }

        private static bool TrySetDimension(ModeledSheet sheet, ModeledRecord record, ModelNode dimension, string valueId, out string refused)
        {
            // A dimension cell takes the id of one of that dimension's values.
            refused = ModelNode.Find(sheet.DimensionValues[dimension.Id], valueId) == null ? "The value is not a value of " + dimension.Name + "." : null;
            if (refused == null)
            {
                record.Dimensions[dimension.Id] = valueId;
            }

            return refused == null;
        }

        private static bool SetAmount(ModeledRecord record, ModelPeriod month, string text)
        {
            if (!SheetCalls.TryParseValue(text, out double? amount))
            {
                return false;
            }

            if (amount.HasValue)
            {
                record.Amounts[month.Id] = amount.Value;
            }
            else
            {
                record.Amounts.Remove(month.Id);
            }

            return true;
        }

        private static JObject RowChange(string name, ModeledSheet sheet, ModeledRecord record, string parentRowId, IEnumerable<JObject> cells)
        {
            // The add-in takes the change's level from "aid" (a new row) or "pid" (a split row).
            int level = int.Parse(sheet.Grid.Level.Id, CultureInfo.InvariantCulture);
            var args = new JObject(
                new JProperty("id", record.RowId),
                new JProperty("code", record.Label),
                new JProperty("label", record.Label),
                new JProperty("parentRowId", parentRowId),
                new JProperty("aid", level),
                new JProperty("pid", level),
                new JProperty("canSplitRow", true),
                new JProperty("canDeleteSplit", true));
            return new JObject(
                new JProperty("success", true),
                new JProperty("results", new JObject(
                    new JProperty("command", new JArray(new JObject(new JProperty("name", name), new JProperty("args", args)))),
                    new JProperty("cells", new JArray(cells)))));
        }

        private static XElement Feeder(ApiCall call, ModeledSheet sheet, JObject feeder)
        {
            return SheetCalls.Feeder(sheet.Grid, call.Instance.SheetSerial(sheet.Grid.Sheet.Id), call.User.Id, feeder);
        }
    }
}
