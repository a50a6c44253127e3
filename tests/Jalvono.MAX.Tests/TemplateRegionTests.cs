using System.Collections.Generic;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Xunit;

namespace Jalvono.MAX.Tests
{
    /// <summary>
    /// The address of a selection of several cells, written as one range for each rectangle.
    /// </summary>
    public sealed class TemplateRegionTests
    {
        [Fact]
        public void A_row_that_does_not_fill_the_width_of_the_row_above_is_an_area_of_its_own()
        {
            var region = new TemplateRegion("Sales", new List<SelectionInfo> { new SelectionInfo(1, 1), new SelectionInfo(1, 2), new SelectionInfo(2, 1) });

            Assert.Equal(2, region.CreateAreas().Length);
        }
    }
}
