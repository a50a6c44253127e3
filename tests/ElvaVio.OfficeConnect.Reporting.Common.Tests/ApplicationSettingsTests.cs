/*
 * Checks that ApplicationSettings over a user XML settings provider gives fixed defaults when no
 * settings file exists. It also checks that values set on an instance built with a writer, then
 * saved, are what a new read-only instance returns. The constructor points the settings location
 * at a new temporary folder, so each test starts with no file and the read-back sees only this
 * test's save.
 */
using System;
using System.Drawing;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Common.Tests
{
    /// <summary>
    /// The add-in's options (the settings dialog writes them, the next start reads them) kept in
    /// the user's settings file.
    /// </summary>
    public class ApplicationSettingsTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test method, so this runs before every test. The
        /// variable is set for the whole process, so anything else in the run that reads it sees
        /// the folder set last.
        /// </summary>
        public ApplicationSettingsTests()
        {
            // The user's settings file goes to a folder of this test's own (Mono finds the
            // application data folder through XDG_CONFIG_HOME).
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "reporting-common-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void SavedOptionsAreReadBackAtTheNextStartAndAFreshFileGivesTheDefaults()
        {
            // Built with the provider only, so nothing is written; the folder is new, so every
            // property checked here falls back to its default.
            var fresh = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());
            Assert.Equal(Rounding.Thousands, fresh.Rounding);
            Assert.Equal(Color.FromArgb(0xFF, 0xFF, 0xE0).ToArgb(), fresh.EditableCellsFillColor.ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 0xFF).ToArgb(), fresh.PendingChangesFontColor.ToArgb());
            Assert.True(fresh.MessageSettings.ShowErrors && fresh.MessageSettings.ShowWarnings && fresh.MessageSettings.ShowInformation);
            Assert.Equal("n/a", fresh.QueryResultReplacementText);

            // Save is called only on this instance, the one built with a writer as well as a
            // provider.
            var settings = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider(), PersistedSettingsFactory.CreateUserXmlSettingsWriter());
            settings.Rounding = Rounding.Millions;
            settings.UpdateReportGroupsOnRefresh = false;
            settings.EditableCellsFillColor = Color.FromArgb(0x12, 0x34, 0x56);
            settings.MessageSettings = new MessagesSettings(true, false, false);
            settings.Save();

            // A new instance reads the file again, so these checks pass only if Save wrote each
            // changed value. The three message flags are checked one by one because the saved set
            // differs from the all-true defaults checked above.
            var read = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());
            Assert.Equal(Rounding.Millions, read.Rounding);
            Assert.False(read.UpdateReportGroupsOnRefresh);
            Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), read.EditableCellsFillColor.ToArgb());
            Assert.True(read.MessageSettings.ShowErrors);
            Assert.False(read.MessageSettings.ShowWarnings);
            Assert.False(read.MessageSettings.ShowInformation);
        }
    }
}
