using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace ElvaVio.OfficeConnect.Windows.Tests
{
    /// <summary>
    /// The shared session's notifications reach the events that the Reporting add-in's
    /// application view model handles (its task pane, Filters and Review boxes, log-out).
    /// </summary>
    public class SharedSessionDataTests
    {
        [Fact]
        public void EachNotificationRaisesItsEvent()
        {
            SharedSessionData data = SharedSessionData.Instance;
            var raised = new List<string>();
            data.SheetTypeChanged += (s, e) => raised.Add("SheetTypeChanged");
            data.ActiveTaskPaneChanged += (s, e) => raised.Add("ActiveTaskPaneChanged " + data.ActiveTaskPane);
            data.LoggedIn += (s, e) => raised.Add("LoggedIn");
            data.LoggedOut += (s, e) => raised.Add("LoggedOut");

            data.NotifyLogin();
            data.ActiveTaskPane = TaskPaneType.Filters;
            data.NotifySheetTypeChanged();
            data.NotifyLogout();

            Assert.Equal(new[] { "LoggedIn", "ActiveTaskPaneChanged Filters", "SheetTypeChanged", "LoggedOut" }, raised);
        }
    }
}
