/*
 * Runs three general custom actions on general.tables and reads the session properties they set.
 * URL rows must form an absolute URL, and a row that doesn't leaves its property empty. For
 * registration rows, a skipped URL does not stop the registry key from being set. The date and
 * time action writes local and UTC times in the sortable format.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Globalization;
using Xunit;

namespace ElvaVio.Install.Common.CustomActions.Tests
{
    public class GeneralActionsTests
    {
        [Fact]
        public void CreateUrlValues_SetsFormattedAbsoluteUrls_AndSkipsOthers()
        {
            Session session = TableSession.Open("general.tables");

            Assert.Equal(ActionResult.Success, GeneralActions.CreateUrlValues(session));
            Assert.Equal("https://planning.example.com/portal", session["PORTALURL"]);
            // The home URL keeps its trailing slash.
            Assert.Equal("https://planning.example.com/", session["HOMEURL"]);
            // Bad row: no scheme, so no absolute URI and no property.
            Assert.Equal(string.Empty, session["HELPURL"]);
        }

        [Fact]
        public void CreateRegistrationValues_SetsUrlAndKey_AndKeepsKeyWhenUrlIsSkipped()
        {
            Session session = TableSession.Open("general.tables");

            Assert.Equal(ActionResult.Success, GeneralActions.CreateRegistrationValues(session));
            Assert.Equal("https://planning.example.com/register", session["REGISTERURL"]);
            Assert.Equal(@"Software\ElvaVio\Registration", session["REGISTERKEY"]);
            // Bad row: the URL is skipped, its registry value still set.
            Assert.Equal(string.Empty, session["ARCHIVEURL"]);
            // The key is set even though the URL of the same row was skipped.
            Assert.Equal(@"Software\ElvaVio\Archive", session["ARCHIVEKEY"]);
        }

        [Fact]
        public void SetDateTimeProperties_SetsSortableLocalAndUtcTimes()
        {
            Session session = TableSession.Open("general.tables");

            Assert.Equal(ActionResult.Success, GeneralActions.SetDateTimeProperties(session));
            // ParseExact with "s" throws unless the value is exactly yyyy-MM-ddTHH:mm:ss, which
            // makes the parse itself the format check.
            DateTime local = DateTime.ParseExact(session["CurrentDateTime"], "s", CultureInfo.InvariantCulture);
            DateTime utc = DateTime.ParseExact(session["CurrentDateTimeUtc"], "s", CultureInfo.InvariantCulture);
            // The "s" format drops fractions of a second, so the stored time is at or before now.
            // The lower bound of zero relies on that, and the upper bound allows a slow run.
            Assert.InRange(DateTime.Now - local, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.InRange(DateTime.UtcNow - utc, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }
    }
}
