using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using Xunit;

namespace ElvaVio.Common.Office.Excel.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// The name of a new report sheet, as the repeating report gives it: the plain name, or,
        /// when that is taken, the numbered form with the first free number; never longer than the
        /// 31 characters Excel allows, and never a name Excel already holds in another case.
        /// </summary>
        [Theory]
        [InlineData("Report", "", "Report")]
        [InlineData("Report", "Report", "Report #1")]
        [InlineData("Report", "Report|Report #1|Report #3", "Report #2")]
        [InlineData("Report", "REPORT", "Report #1")]
        [InlineData("A Very Long Report Name For Sales 2026", "", "A Very Long Report Name For Sal")]
        [InlineData("A Very Long Report Name For Sales 2026", "A Very Long Report Name For Sal", "A Very Long Report Name For  #1")]
        public void GetUniqueString_GivesTheFirstFreeSheetName(string name, string existing, string expected)
        {
            var input = new UniqueStringInput("{0}", new[] { name }, formatIfExists: "{0} #{1}", args: new[] { name, null });

            string result = Utility.GetUniqueString(input, existing.Split('|'));

            Assert.Equal(expected, result);
        }

        /// <summary>
        /// The name of a "view by" sheet: the number goes into the slot the caller names, here the
        /// third parameter, after the sheet and the cell.
        /// </summary>
        [Fact]
        public void GetUniqueString_PutsTheNumberIntoTheSlotTheCallerNames()
        {
            var input = new UniqueStringInput("{0} by {1}", new[] { "Sales", "B5" }, 0, "{0} by {1} ({2})", new[] { "Sales", "B5", null }, 0, 2);

            Assert.Equal("Sales by B5 (2)", Utility.GetUniqueString(input, new[] { "Sales by B5", "Sales by B5 (1)" }));
        }
    }
}
