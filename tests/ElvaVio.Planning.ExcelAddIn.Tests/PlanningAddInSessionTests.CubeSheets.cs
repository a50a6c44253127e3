using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.Planning.Client.ExcelPlanning;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// A cube sheet: its load, the task pane's dimension choices and Submit. Under Mono each load
    /// ends where <c>CubeDimensionController.loadHeader</c> names the WPF pane, after the rows are
    /// written; the test then reads the dimensions as loadHeader does (014
    /// <see cref="AdaptiveAPI.LoadCubeSheetInfo"/>) and makes the pane's choices through
    /// <see cref="ThisAddIn"/> and 045 <see cref="PlanningCubeSheetHelper"/>.
    /// </summary>
    public sealed partial class PlanningAddInSessionTests
    {
        [Fact]
        public void A_cube_sheet_shows_the_chosen_region_keeps_a_submitted_cell_and_pivots()
        {
            this.session.OpenPlanningSheet("Revenue Cube", 103, "Sales", 2);
            AdaptiveSheet sheet = this.session.Sheet;
            AdaptiveAPI.LoadCubeSheetInfo(sheet, sheet.SheetModel.LoadSheetStructureResponse);
            Assert.Equal(new[] { "-2" }, sheet.cubeMetaDataModel.RowDims.Select(d => d.id));
            Assert.Equal(new[] { "-3" }, sheet.cubeMetaDataModel.ColDims.Select(d => d.id));
            Assert.Equal("2 12", sheet.CubeViewState.SelectedMembers["-1"] + " " + sheet.CubeViewState.SelectedMembers["10"]);
            string northAmerica = this.session.Cell("B4");

            // The pane's Region tree: Europe.
            CubeDimension region = sheet.SheetModel.LoadSheetStructureResponse.Sheet.CubeDimensions.Dimensions.Single(d => d.Name == "Region");
            Loaded(() => this.session.AddIn.SetSelectedCubeDimensionValue(region, region.CubeDimensionValues.Single(v => v.Name == "Europe")));
            Assert.Equal(new[] { "80000", "50000" }, new[] { northAmerica, this.session.Cell("B4") });

            // Europe's Product Revenue in January, submitted, then put back: the tests share the service.
            foreach (string value in new[] { "50500", "50000" })
            {
                this.Edit("B4", value, out List<ExcelPlanningCell> goods);
                sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));
                this.session.AddIn.DoSubmit();
                Assert.Equal(0, sheet.ChangeList.ChangeCount);
                Assert.Equal(value, this.session.Cell("B4"));
            }

            // Pivot: the months go down and the accounts across.
            string[][] before = Grid(this.session, 4, 6, 'B', 'N');
            this.session.Run("autoclick Yes");
            var helper = new PlanningCubeSheetHelper(this.session.AddIn);
            Loaded(helper.PivotAxes);
            Assert.Equal(before, Enumerable.Range(0, 3).Select(c => Grid(this.session, 4, 16, 'B', 'D').Select(r => r[c]).ToArray()));

            // Reset to default: the accounts down again, for North America.
            Loaded(helper.ResetToDefaultState);
            this.session.Run("autoclick OK");
            Assert.Equal(new[] { "Product Revenue", northAmerica }, new[] { this.session.Cell("A4").Trim(), this.session.Cell("B4") });
        }

        private static void Loaded(Action load)
        {
            Exception paneUpdate = Record.Exception(load);
            Assert.True(paneUpdate == null || paneUpdate is TypeLoadException || paneUpdate is BadImageFormatException, paneUpdate?.ToString());
        }

        private static string[][] Grid(PlanningAddInSession session, int firstRow, int lastRow, char firstColumn, char lastColumn)
        {
            return Enumerable.Range(firstRow, lastRow - firstRow + 1)
                .Select(r => Enumerable.Range(firstColumn, lastColumn - firstColumn + 1).Select(c => session.Cell((char)c + r.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray())
                .ToArray();
        }
    }
}
