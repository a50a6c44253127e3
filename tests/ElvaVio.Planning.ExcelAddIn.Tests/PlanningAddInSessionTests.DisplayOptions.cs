using System.Globalization;
using System.Linq;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// The Display Options dialog's view model on Revenue Plan, given what the ribbon's Display
    /// Options button gives it.
    /// </summary>
    public sealed partial class PlanningAddInSessionTests
    {
        [Fact]
        public void After_a_start_that_shows_no_columns_the_dialog_lists_the_columns_the_sheet_gets()
        {
            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            AdaptiveSheet sheet = this.session.Sheet;
            ThisAddIn addIn = this.session.AddIn;
            TimeOutput time = addIn.AdaptiveClient.ExportTime(sheet.InstanceCode, addIn, sheet.Version);
            var options = new DisplayOptionsViewModel(new DisplayOptionsInfo
            {
                ViewState = sheet.ViewState, Version = sheet.Version, SheetType = addIn.getActiveSheetType(), Instance = addIn.SelectedInstance,
                Periods = time.Periods, Stratum = time.Stratum,
                HighestStratum = FindStratum(time.Stratum, sheet.CoarsestStratumId), LowestStratum = FindStratum(time.Stratum, sheet.FinestStratumId),
            });
            // The list the dialog's column grid is bound to when it opens.
            ColumnCollection shown = options.Columns;

            // Start "Leaf" with no leaf chosen yet is no valid range; Start of Version is again.
            options.StartPeriod = options.StartPeriods.Single(p => p.CalendarPeriodType == CalendarPeriodType.Leaf);
            Assert.False(options.IsStateValid);
            options.StartPeriod = options.StartPeriods.First();

            Assert.True(options.IsStateValid);
            // Revenue Plan shows one year: the column listed is the one the sheet's calendar gets.
            Assert.Same(sheet.ViewState.ViewStateInfo.Time.Calendar.Columns.Single(), Assert.Single(shown).PlanningColumn);
        }

        private static Stratum FindStratum(Stratum stratum, int id)
        {
            while (stratum.Id != id.ToString(CultureInfo.InvariantCulture))
            {
                stratum = stratum.ChildStratum;
            }

            return stratum;
        }
    }
}
