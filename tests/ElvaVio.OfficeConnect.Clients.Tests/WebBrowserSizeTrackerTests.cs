/*
 * Checks that the login window sizes kept by WebBrowserSizeTracker survive a restart. The test
 * records and clears sizes through one shared settings client, then disposes it and reads them
 * through a new client on the same file. The lookups differ in query and fragment from the
 * recorded URLs. Each instance uses its own temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using Xunit;

namespace ElvaVio.OfficeConnect.Clients.Tests
{
    public sealed class WebBrowserSizeTrackerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "WebBrowserSizeTrackerTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The login window keeps the size the user gave it for a page, whatever the query, and
        /// finds it again at the next start.
        /// </summary>
        [Fact]
        public void SizeOfALoginPage_IsKeptForTheNextStart()
        {
            // Leaving this block disposes the first settings client before the second opens the
            // same file.
            using (var settings = this.CreateSettings())
            {
                var tracker = new WebBrowserSizeTracker(settings);
                // Recorded with a query and a fragment and looked up later with a different query,
                // so only the page decides the match.
                tracker.UpdateSize(new Uri("https://login.example.com/page?state=1#top"), 520, 410);
                tracker.UpdateSize(new Uri("https://login.example.com/other"), 300, 200);
                // Clears the size for /other through a URL with a different query.
                tracker.ClearSize(new Uri("https://login.example.com/other?x=2"));
                // Called before the settings are disposed, so the tracked sizes are in place for
                // the next start.
                tracker.CompleteTracking();
            }

            using (var settings = this.CreateSettings())
            {
                var tracker = new WebBrowserSizeTracker(settings);

                Assert.Equal((520d, 410d), tracker.GetSize(new Uri("https://login.example.com/page?state=2")));
                // A page without a kept size gives (0, 0).
                Assert.Equal((0d, 0d), tracker.GetSize(new Uri("https://login.example.com/other")));
            }
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        private SharedSettingsClient CreateSettings()
        {
            return new SharedSettingsClient(Path.Combine(this.folder, "shared.config"), SharedSettingsClient.DefaultXmlRootName);
        }
    }
}
