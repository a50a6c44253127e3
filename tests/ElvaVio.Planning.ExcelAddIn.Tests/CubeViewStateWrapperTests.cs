using System.Collections.Generic;
using ElvaVio.OfficeConnect.Planning.Sheets;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// A cube sheet's view state as the task pane's dimension moves change it.
    /// </summary>
    public sealed class CubeViewStateWrapperTests
    {
        [Fact]
        public void Moving_the_last_row_dimension_down_keeps_it_last()
        {
            var state = new CubeViewStateWrapper("-3", new[] { "-2", "10" }, new Dictionary<string, string>());

            state.MoveVerticalDimensions("10", false);

            Assert.Equal(new[] { "-2", "10" }, state.VerticalAxisDimensions);
        }
    }
}
