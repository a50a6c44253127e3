/*
 * Checks two business rules. The Run extension over a sequence of rules returns the first failing
 * result and evaluates no rule after it. The single-row-or-column selection rule accepts one row
 * or one column but rejects several rows or a cell. Rule wraps a delegate so each case can decide
 * its own result or throw.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Services.Tests
{
    public class BusinessRuleTests
    {
        private sealed class Rule : IBusinessRule
        {
            private readonly Func<RuleResult> isValid;

            public Rule(Func<RuleResult> isValid) => this.isValid = isValid;

            public RuleResult IsValid() => this.isValid();
        }

        [Fact]
        public void RunStopsAtTheFirstBrokenRule()
        {
            // The third rule throws if it is evaluated, so a passing Assert.Same shows that Run
            // stopped at the second rule.
            var broken = new RuleResult { IsValid = false, ErrorMessage = "first" };
            var rules = new IBusinessRule[]
            {
                new Rule(() => RuleResult.Valid),
                new Rule(() => broken),
                new Rule(() => throw new InvalidOperationException("a later rule ran")),
            };

            // Assert.Same checks reference identity, so Run must hand back this exact result
            // instance.
            Assert.Same(broken, rules.Run());
            // With only the valid first rule, Run yields a valid result, but an empty sequence
            // throws ArgumentException instead of counting as valid.
            Assert.True(rules.Take(1).Run().IsValid);
            Assert.Throws<ArgumentException>(() => new IBusinessRule[0].Run());
        }

        [Theory]
        [InlineData("r4", true)]
        [InlineData("c4", true)]
        [InlineData("r4 r5", false)]   // a group goes to one row or column
        [InlineData("4:2", false)]
        public void AGroupIsAppliedToASingleRowOrColumn(string locations, bool valid)
        {
            var sheet = new SheetInfo(Guid.NewGuid(), 1, "Report");
            // Maps "r4" to row 4, "c4" to column 4 and any other token, such as "4:2", to the cell
            // at row 4, column 2. The ILocationInfo cast gives the nested conditional a common
            // type.
            var infos = locations.Split(' ').Select(l => l[0] == 'r' ? new RowLocationInfo(int.Parse(l.Substring(1)), sheet, "Book1")
                : l[0] == 'c' ? (ILocationInfo)new ColumnLocationInfo(int.Parse(l.Substring(1)), sheet, "Book1")
                : new CellLocationInfo(new CellAddress(4, 2), sheet, "Book1", LocationInfo.DefaultLocationCategory)).ToList();

            Assert.Equal(valid, new SingleRowOrColumnSelectionRule(infos).IsValid().IsValid);
        }
    }
}
