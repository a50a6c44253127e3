// Stands in for the maker's planning service: the excelPlanning call on a cube sheet (structure,
// data, view state, keep-alive, the updates of cells and the commit of its upload), answered from
// and applied to the served model.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Answers the excelPlanning calls on a cube sheet.
    /// </summary>
    public static class CubeSheetCalls
    {
        /// <summary>
        /// excelPlanning on a cube sheet: the view state's cube-dims give the axes and the selected
        /// members (the level's, else the filters' level); resetToDefault takes the sheet's own.
        /// </summary>
        public static XElement ExcelPlanning(ApiCall call, ModelNode sheet, ModelNode version)
        {
            XElement sheetElement = call.Child("sheet");
            bool reset = (string)sheetElement.Attribute("resetToDefault") == "true";

            // The commit carries its view state in its upload.
            XElement upload = call.Child("client-upload-data");
            var cube = new CubeSheet(
                call.Instance,
                sheet,
                version,
                (string)call.Child("filters")?.Element("levels")?.Element("level")?.Attribute("id"),
                reset ? null : upload?.Element("view-state") ?? call.Child("view-state"));
            if (cube.Level == null)
            {
                return Responses.Error("Invalid-argument", "The sheet is not used on the level.");
            }

            if (cube.Rows == null)
            {
                return Responses.Error("Invalid-argument", "The axes name a dimension that the sheet does not have.");
            }

            int serial = call.Instance.SheetSerial(sheet.Id);
            string userId = call.User.Id;
            string unsavedKey = string.Join("|", userId, call.Instance.Code, sheet.Id, version.Id);
            if ((string)sheetElement.Attribute("tickleOnly") == "true")
            {
                return Responses.Success(new XElement("tickleResult", "tickleOk"));
            }

            switch ((string)sheetElement.Attribute("requesttype") ?? "S")
            {
                case "S":
                case "D":
                    lock (ServiceState.Unsaved)
                    {
                        // A load starts again from the stored values; the add-in sends its edits again.
                        ServiceState.Unsaved.Remove(unsavedKey);
                    }

                    return Responses.Success(cube.SheetElement(serial, userId));
                case "P+VS":
                    return Responses.Success(new XElement("Sheet", cube.Grid.SheetAttributes(serial, userId), cube.ViewStateElement(), cube.DimensionsElement()));
                case "A" when upload != null:
                    return Commit(call, cube, sheet, upload, unsavedKey);
                case "A":
                    return Update(call, cube, sheet, unsavedKey);
                default:
                    return Responses.Error("Invalid-argument", "The request type is not known.");
            }
        }

        private static XElement Update(ApiCall call, CubeSheet cube, ModelNode sheet, string unsavedKey)
        {
            string json = call.Child("requestJSON")?.Value;
            if (string.IsNullOrWhiteSpace(json))
            {
                return Responses.Error("Invalid-argument", "The sheet request holds no change.");
            }

            JObject request = JObject.Parse(json);
            string action = (string)request["action"];
            if (action != "cvUpdate" && action != "formulaAccess")
            {
                // addSplit, deleteSplit and splitRow: the cube's rows are its members, it has no splits.
                return Responses.Error("show-message", "Sheet control save failed: the rows of this sheet cannot be split.");
            }

            var cells = new List<Tuple<CubeRow, Dictionary<string, CubeMember>, double?>>();
            foreach (JObject cell in (request["cells"] as JArray ?? new JArray()).OfType<JObject>())
            {
                CubeRow row = cube.FindRow((string)cell["coordinate"]?["row"]);
                CubeMember column = cube.Dimension(cube.XAxis).Find((string)cell["coordinate"]?["column"]);
                Dictionary<string, CubeMember> members = row == null || column == null ? null : cube.Cell(row.Members, column);
                double? value = null;
                if (action == "cvUpdate" && (members == null || !cube.Editable(members)))
                {
                    return Responses.Error("show-message", "The cell cannot be edited.");
                }

                if (action == "cvUpdate" && !SheetCalls.TryParseValue(cell["value"]?["value"], out value))
                {
                    return Responses.Error("show-message", "The value is not a number.");
                }

                cells.Add(Tuple.Create(row, members, value));
            }

            if (action == "formulaAccess")
            {
                // The model keeps values only, so a cell's formula is its value.
                var formulas = new JArray(cells.Select(c => c.Item2 == null ? string.Empty : SheetGrid.Format(cube.Value(c.Item2))));
                return SheetCalls.Feeder(cube.Grid, call.Instance.SheetSerial(sheet.Id), call.User.Id, new JObject(new JProperty("results", formulas)));
            }

            lock (ServiceState.Unsaved)
            {
                Dictionary<string, double?> unsaved = SheetCalls.Unsaved(unsavedKey, cube.Edits);
                foreach (var cell in cells)
                {
                    cube.Edits[cube.Key(cell.Item2)] = unsaved[cube.Key(cell.Item2)] = cell.Item3;
                }
            }

            var results = new JArray(cells.Select(c => c.Item1).Distinct().SelectMany(cube.RowCells));
            return SheetCalls.Feeder(cube.Grid, call.Instance.SheetSerial(sheet.Id), call.User.Id, new JObject(new JProperty("results", results)));
        }

        private static XElement Commit(ApiCall call, CubeSheet cube, ModelNode sheet, XElement upload, string unsavedKey)
        {
            // Each row names a member of each dimension of the y axis, each cell one of the x axis.
            var changes = new List<KeyValuePair<Dictionary<string, CubeMember>, double?>>();
            foreach (XElement row in upload.Element("rows")?.Elements("row") ?? Enumerable.Empty<XElement>())
            {
                string[] ids = ((string)row.Attribute("dv-id") ?? string.Empty).Split(',');
                List<CubeMember> rowMembers = cube.YAxis.Select((y, i) => i < ids.Length ? cube.Dimension(y).Find(ids[i]) : null).ToList();
                foreach (XElement cell in row.Element("cells")?.Elements("cell") ?? Enumerable.Empty<XElement>())
                {
                    CubeMember column = cube.Dimension(cube.XAxis).Find((string)cell.Attribute("dv-id"));
                    Dictionary<string, CubeMember> members = rowMembers.Contains(null) || column == null ? null : cube.Cell(rowMembers, column);
                    if (members == null || !cube.Editable(members) || !SheetCalls.TryParseValue((string)cell.Attribute("cv"), out double? value))
                    {
                        return Responses.Error("show-message", "Sheet control save failed: a cell is outside the sheet, cannot be edited or is not a number.");
                    }

                    changes.Add(new KeyValuePair<Dictionary<string, CubeMember>, double?>(members, value));
                }
            }

            foreach (var change in changes)
            {
                cube.Store(change.Key, change.Value);
            }

            lock (ServiceState.Unsaved)
            {
                ServiceState.Unsaved.Remove(unsavedKey);
            }

            call.Instance.RaiseSheetSerial(sheet.Id);
            return Responses.Success(new XElement("Sheet", cube.Grid.SheetAttributes(call.Instance.SheetSerial(sheet.Id), call.User.Id)));
        }
    }
}
