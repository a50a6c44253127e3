using System;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// The keep-alive while a sheet other than the one the log-in marked is active. In the class
    /// of the other in-process tests: the host runs one add-in in a process.
    /// </summary>
    public sealed partial class PlanningAddInSessionTests
    {
        [Fact]
        public void A_keep_alive_tick_while_a_sheet_without_the_server_property_is_active_reaches_the_service()
        {
            // Expense Plan, refreshed, was active at log-in and keeps the service's address; Notes has none.
            this.session.ExpensePlan.Activate();
            this.session.Run("activate Notes");
            object keepAlive = typeof(ThisAddIn).Assembly.GetType("ElvaVio.Planning.ExcelAddIn.SheetKeepAliveManager").GetProperty("Instance").GetValue(null);

            // The timer's callback, as it runs on each tick.
            Exception tick = Record.Exception(() => PlanningAddInSession.Call(keepAlive, "KeepAlive", new object[] { null }));

            Assert.Null(tick);
        }
    }
}
