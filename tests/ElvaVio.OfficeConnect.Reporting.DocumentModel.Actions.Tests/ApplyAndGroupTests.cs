/*
 * Runs the document model actions behind apply and group against a Workbench, which holds an Excel
 * application with one workbook, the document manager, and the mock adapter's instance and element
 * trees. Each test executes an action and reads the report parts back from the sheet definition,
 * cell by cell, with PartAtAsync. It then checks the element identities in their criteria, and two
 * tests also revert and check what is left. ActivateReportSheet follows the first apply so that
 * later actions find Sheet1 active again after the location map sheet is hidden.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.Tests
{
    /// <summary>
    /// The actions that the apply and group operations run: elements of the mock adapter are
    /// linked to cells of a sheet, grouped, and the actions reverted.
    /// </summary>
    public class ApplyAndGroupTests
    {
        /// <summary>
        /// One report date shared by every apply, so all criteria are built for the same date.
        /// </summary>
        private static readonly DateTime ReportDate = new DateTime(2015, 6, 30);

        [Fact]
        public async Task AppliedElementsBecomePartsThatAGroupTakesAndRevertingTakesBothBack()
        {
            var bench = new Workbench();
            // The first Accounts child that has at least three children, so three of them can be
            // applied and then grouped.
            var parent = bench.Tree("Accounts").Children.First(n => n.Children.Count() >= 3);
            var children = parent.Children.Take(3).ToList();

            // TotalLocationCount matches the three locations added in the loop.
            var input = new ApplyActionInput { Instance = bench.Instance, ReportDate = ReportDate, TotalLocationCount = 3 };
            for (int i = 0; i < 3; i++)
            {
                input.EntityIdentityInfoList.Add(Workbench.Entity(children[i]));
                // Element i goes to row 3+i in column 1, so the parts sit at (3,1), (4,1) and
                // (5,1) and are read back at those addresses.
                input.Locations.Add(Workbench.Cell(3 + i, 1));
            }

            // None is passed because the target cells hold nothing yet.
            var apply = new ApplyMultipleLocationAction(bench.Book, bench.DocumentManager, input, new ReportInstanceInfo(bench.Instance), ReplacePromptResponse.None, bench.Settings);
            Assert.Equal(ActionEndState.Success, (await apply.ExecuteAsync()).EndState);
            var parts = new ReportPart[3];
            for (int i = 0; i < 3; i++)
            {
                parts[i] = await bench.PartAtAsync(3 + i, 1);
                // Each part's criteria hold exactly the one element applied to its cell.
                Assert.Equal(new[] { children[i].Value.Id }, parts[i].Criteria.GetElementIdentities(bench.Instance));
            }

            bench.ActivateReportSheet();
            // The parent's children beyond the first three are passed as the disabled set,
            // separate from the three that are grouped.
            var disabled = parent.Children.Skip(3).Select(n => (ReportElementIdentity)n.Value.Id);
            var group = new CreateReportGroupAction(
                (IWorkbookClient)bench.Book, bench.DocumentManager, bench.Instance, parent.Value.Id,
                children.Select(n => (ReportElementIdentity)n.Value.Id), disabled, parts);
            // Group creation runs synchronously, unlike the apply actions, which are awaited.
            Assert.Equal(ActionEndState.Success, group.Execute().EndState);
            var document = await bench.DocumentManager.GetDocumentAsync(bench.Book);
            var created = (await bench.ReportSheetAsync()).GetDefinition<ReportSheetDefinition>().Groups.Single();
            // The group holds the applied parts themselves, matched by id and in the order they
            // were given.
            Assert.Equal(parts.Select(p => p.Id), created.Parts.Select(p => p.Id));
            Assert.True(document.GetDefinition<ReportDocumentDefinition>().HasGroups);

            // Reverting the group leaves the applied parts; reverting the apply removes them.
            Assert.Equal(ActionEndState.Success, group.Revert().EndState);
            Assert.Empty((await bench.ReportSheetAsync()).GetDefinition<ReportSheetDefinition>().Groups);
            Assert.False(document.GetDefinition<ReportDocumentDefinition>().HasGroups);
            // Row 4 is the middle applied cell; its part is still there, which shows that
            // reverting the group does not undo the apply.
            Assert.NotNull(await bench.PartAtAsync(4, 1));

            Assert.Equal(ActionEndState.Success, (await apply.RevertAsync()).EndState);
            Assert.Null(await bench.PartAtAsync(4, 1));
        }

        /// <summary>
        /// A second element applied to a cell that holds one: Replace takes out the elements of the
        /// new one's type (only), Append keeps them. Reverting the second apply gives back the
        /// first element alone.
        /// </summary>
        [Theory]
        [InlineData(ReplacePromptResponse.Replace, true, false)]
        [InlineData(ReplacePromptResponse.Append, true, true)]
        [InlineData(ReplacePromptResponse.Replace, false, true)]
        public async Task ApplyingToACellThatHoldsAnElement(ReplacePromptResponse response, bool sameType, bool keepsFirst)
        {
            var bench = new Workbench();
            var accounts = bench.Tree("Accounts").Children.ToList();
            var first = Workbench.Entity(accounts[0]);
            // With sameType the second element comes from the same Accounts tree as the first;
            // otherwise it comes from Scenarios, a different element type.
            var second = Workbench.Entity(sameType ? accounts[1] : bench.Tree("Scenarios").Children.First());
            var cell = Workbench.Cell(4, 2);
            var apply = new ApplySingleLocationAction(bench.Book, bench.DocumentManager, cell, new[] { first }, ReportDate, bench.Instance, ReplacePromptResponse.None, bench.Settings);
            Assert.Equal(ActionEndState.Success, (await apply.ExecuteAsync()).EndState);
            bench.ActivateReportSheet();

            // The answer to the replace prompt is given up front as the theory row's response.
            var again = new ApplySingleLocationAction(bench.Book, bench.DocumentManager, cell, new[] { second }, ReportDate, bench.Instance, response, bench.Settings);
            Assert.Equal(ActionEndState.Success, (await again.ExecuteAsync()).EndState);
            // Traced by row: (Replace, same type) leaves the second element only; (Append, same
            // type) gives first then second; (Replace, Scenarios element) keeps the account and
            // adds the scenario after it.
            var expected = (keepsFirst ? new[] { first, second } : new[] { second }).Select(e => e.Identity);
            Assert.Equal(expected, (await bench.PartAtAsync(4, 2)).Criteria.GetElementIdentities(bench.Instance));

            Assert.Equal(ActionEndState.Success, (await again.RevertAsync()).EndState);
            Assert.Equal(new[] { first.Identity }, (await bench.PartAtAsync(4, 2)).Criteria.GetElementIdentities(bench.Instance));
        }

        /// <summary>
        /// Applying a group to a row (ApplyReportGroupService's row case): one row is inserted an
        /// element at the start row, each new row gets its element's part, and the new group on
        /// the sheet and in the document holds those parts.
        /// </summary>
        [Fact]
        public async Task ApplyingAGroupToARowInsertsARowAnElementAndGroupsTheirParts()
        {
            var bench = new Workbench();
            // The sheet is reached through the Excel interop object to set and read cell values
            // directly.
            var sheet1 = (Microsoft.Office.Interop.Excel.Worksheet)bench.Application.ActiveWorkbook.Worksheets["Sheet1"];
            // Content below the start row; after the insert it must have moved down one row for
            // each child.
            sheet1.get_Range("A5").Value2 = "Total";
            // The report already holds a scenario in its corner cell.
            var scenario = new ApplySingleLocationAction(bench.Book, bench.DocumentManager, Workbench.Cell(1, 1), new[] { Workbench.Entity(bench.Tree("Scenarios").Children.First()) }, ReportDate, bench.Instance, ReplacePromptResponse.None, bench.Settings);
            // This first apply sets up the report and hides the location map sheet, which is why
            // the activation follows.
            Assert.Equal(ActionEndState.Success, (await scenario.ExecuteAsync()).EndState);
            bench.ActivateReportSheet();

            // Here every child of the parent is applied, not just three.
            var parent = bench.Tree("Accounts").Children.First(n => n.Children.Count() >= 3);
            var children = parent.Children.Select(Workbench.Entity).ToList();
            // The group starts at row 5 of Sheet1; the sheet id is empty, as in Workbench.Cell.
            var start = new Locations.Spreadsheet.RowLocationInfo(5, new Locations.Spreadsheet.SheetInfo(Guid.Empty, 1, "Sheet1"), "Book1");
            // TotalCount and the entity list both cover all the children, one for each new row.
            var baseInput = new ApplyActionInput { Instance = bench.Instance, ReportDate = ReportDate, TotalCount = children.Count };
            foreach (var child in children)
            {
                baseInput.EntityIdentityInfoList.Add(child);
            }

            // Immediate children of the parent, from the single start row; the disabled set is
            // empty and the base input carries the elements to apply.
            var groupInput = new ReportGroupInputToAction(
                new ReportGroupApplyInput(ReportGroupApplyType.ImmediateChildren, parent.Value.Name, new[] { start }, new[] { parent.Value.Id }),
                parent.Value.Id, children, Enumerable.Empty<EntityIdentityInfo>(), children.Count, false, baseInput);
            var apply = new ApplyReportGroupToRowsAction((IWorkbookClient)bench.Book, bench.DocumentManager, groupInput, bench.Instance, ReportDate, bench.Settings);

            Assert.Equal(ActionEndState.Success, apply.Execute().EndState);
            // With n children, n rows are inserted at row 5, so the Total label moves from A5 to
            // A(5+n), for example A8 for three children.
            Assert.Equal("Total", sheet1.get_Range("A" + (5 + children.Count)).Value2);
            var parts = new ReportPart[children.Count];
            for (int i = 0; i < children.Count; i++)
            {
                // Each inserted row 5+i is looked up with column 0 to find that row's part.
                parts[i] = await bench.PartAtAsync(5 + i, 0);
                Assert.Equal(new[] { children[i].Identity }, parts[i].Criteria.GetElementIdentities(bench.Instance));
            }

            var group = (await bench.ReportSheetAsync()).GetDefinition<ReportSheetDefinition>().Groups.Single();
            Assert.Equal(parts.Select(p => p.Id), group.Parts.Select(p => p.Id));
            // The action's result lists the new locations in the same order as the parts.
            Assert.Equal(parts.Select(p => p.Location), apply.Result.Select(r => r.Location));
            Assert.True((await bench.DocumentManager.GetDocumentAsync(bench.Book)).GetDefinition<ReportDocumentDefinition>().HasGroups);
        }
    }
}
