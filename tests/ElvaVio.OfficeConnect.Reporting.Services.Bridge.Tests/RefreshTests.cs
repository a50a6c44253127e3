using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge.Tests
{
    /// <summary>
    /// The refresh job as the add-in runs it: elements of the mock adapter are applied to rows and
    /// columns of a sheet, and the sheet is refreshed through the refresh client that the add-in's
    /// factory builds (031 -> 034 hosted refresh service -> report result service).
    /// </summary>
    public class RefreshTests
    {
        /// <summary>
        /// Accounts on rows, a year and its first quarter on columns, the Actual scenario on the
        /// rows, and a label of the row's account name on the first column: each row and column
        /// intersection gets the adapter's value for its elements, scaled by the report's
        /// rounding, and each row's label cell the text with the account's name.
        /// </summary>
        [Theory]
        [InlineData(Rounding.Ones, 1)]
        [InlineData(Rounding.Thousands, 1000)]
        public async Task RefreshWritesTheAdaptersValueOfEachIntersectionScaledByTheRounding(Rounding rounding, int factor)
        {
            var bench = await RefreshBench.CreateAsync();
            var parent = bench.Tree("Accounts").Children.First(n => n.Children.Count() >= 2);
            var accounts = new[] { parent, parent.Children.First() };
            var year = bench.Tree("Custom Calendar").Children.First();
            var periods = new[] { year, year.Children.First() };
            var actual = bench.Tree("Scenarios").Children.Single(n => n.Value.Name == "Actual");

            // Rows 2 and 3; applying the columns inserts a row above the headers, so the rows end
            // on 3 and 4.
            await bench.ApplyToRowsAsync(ReplacePromptResponse.None, (accounts[0], 2), (accounts[1], 3));
            await bench.ApplyToColumnsAsync((periods[0], 2), (periods[1], 3));
            await bench.ApplyToRowsAsync(ReplacePromptResponse.Append, (actual, 3), (actual, 4));
            var accountType = ((ReportElementIdentity)accounts[0].Value.Id).ElementType.Id;
            await bench.ApplyLabelToColumnAsync(new ReportLabel("Account {0}", new[] { new ReportElementLabelDefinition(BuiltInLabel.Name, 0, accountType) }), 1);
            (await bench.DocumentAsync()).GetDefinition<ReportDocumentDefinition>().Options.Rounding = rounding;

            var results = await bench.RefreshAsync();

            var sheet = Assert.IsType<CellValueSheetResult>(Assert.Single(results, r => r is CellValueSheetResult));
            Assert.True(sheet.Succeeded);
            var expected = await bench.GetValuesAsync(accounts, periods, actual);
            Assert.Equal(
                expected.Select(e => (e.Row + 3, e.Column + 2, (decimal?)(e.Value / factor))).OrderBy(e => e),
                sheet.CellResults.Where(c => !c.IsLabel).Select(c => (c.CellAddress.Row, c.CellAddress.Column, c.DecimalValue)).OrderBy(c => c));
            Assert.Equal(
                accounts.Select((a, i) => (i + 3, 1, "'Account " + a.Value.Name)),
                sheet.CellResults.Where(c => c.IsLabel).Select(c => (c.CellAddress.Row, c.CellAddress.Column, c.StringValue)).OrderBy(c => c));
            Assert.True(Assert.Single(results, r => r is DocumentResult).Succeeded);
        }

        /// <summary>
        /// A document bound to an instance that its adapter no longer offers is not refreshed: the
        /// refresh yields no result at all (034 ReportRefreshService).
        /// </summary>
        [Fact]
        public async Task ADocumentOfAnInstanceNoLongerOfferedYieldsNoResult()
        {
            var bench = await RefreshBench.CreateAsync();
            bench.DocumentInstance = new ReportInstanceInfo(bench.Instance.DataAdapterId, new StringIdentity("no longer offered"));
            await bench.ApplyToRowsAsync(ReplacePromptResponse.None, (bench.Tree("Accounts").Children.First(), 2));

            Assert.Empty(await bench.RefreshAsync());
        }
    }
}
