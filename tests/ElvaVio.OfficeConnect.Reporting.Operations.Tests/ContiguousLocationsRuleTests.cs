using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Operations.Tests
{
    /// <summary>
    /// Creating a report group needs a contiguous block of rows or columns (CreateReportGroupService
    /// runs this rule without gaps).
    /// </summary>
    public class ContiguousLocationsRuleTests
    {
        [Theory]
        [InlineData("r1 r2 r3", false, true)]
        [InlineData("r3 r1 r2", false, true)]          // order of selection does not matter
        [InlineData("r1 r3", false, false)]            // a skipped row
        [InlineData("r1 r3", true, true)]              // ... allowed with gaps
        [InlineData("2:1 2:2 3:1 3:2", false, true)]   // a block of cells
        [InlineData("2:1 2:2 3:1", false, false)]      // the last row is short
        [InlineData("2:1 2:3", false, false)]          // a skipped column
        [InlineData("2:1 2:2 3:1 3:3", false, false)]  // a later row leaves the first row's columns
        public void Contiguous(string locations, bool allowGaps, bool valid)
        {
            var rule = new ContiguousLocationsRule(ApplyRulesTests.Parse(locations.Split(' ')), "not contiguous", allowGaps);
            var result = rule.IsValid();
            Assert.Equal(valid, result.IsValid);
            Assert.Equal(valid ? null : "not contiguous", result.ErrorMessage);
        }
    }
}
