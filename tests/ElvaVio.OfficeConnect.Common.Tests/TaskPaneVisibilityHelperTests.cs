using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace ElvaVio.OfficeConnect.Common.Tests
{
    public class TaskPaneVisibilityHelperTests
    {
        /// <summary>
        /// The Reporting add-in hides its pane on reviewer sheets and brings it back on the others;
        /// a sheet of no add-in counts as hidden while another add-in's pane is the active one.
        /// </summary>
        [Theory]
        [InlineData(SheetType.Reporting, SheetType.Reviewer, TaskPaneType.Reporting, true, VisibilityAction.Hide)]
        [InlineData(SheetType.Reporting, SheetType.Reviewer, TaskPaneType.Reporting, false, VisibilityAction.None)]
        [InlineData(SheetType.Reviewer, SheetType.Reporting, TaskPaneType.Reporting, false, VisibilityAction.Restore)]
        [InlineData(SheetType.Reviewer, SheetType.Reviewer, TaskPaneType.Reporting, true, VisibilityAction.Hide)]
        [InlineData(SheetType.Reporting, SheetType.Reporting, TaskPaneType.Reporting, true, VisibilityAction.None)]
        [InlineData(SheetType.Reporting, SheetType.None, TaskPaneType.Planning, true, VisibilityAction.Hide)]
        [InlineData(SheetType.Reporting, SheetType.None, TaskPaneType.Reporting, true, VisibilityAction.None)]
        public void GetVisibilityAction_HidesThePaneOnTheSheetsItDoesNotServe(SheetType previous, SheetType current, TaskPaneType activePane, bool visible, VisibilityAction expected)
        {
            var helper = new TaskPaneVisibilityHelper(SheetType.ReportingReport, TaskPaneType.ReportDesign, SheetType.Reviewer);
            helper.GetVisibilityAction(previous, activePane, true);

            Assert.Equal(expected, helper.GetVisibilityAction(current, activePane, visible));
        }
    }
}
