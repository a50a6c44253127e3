/*
 * Runs the add-in's update check against an update definition in a temporary folder, or against a
 * remote host, and checks both the result and which message boxes appear. Each case writes
 * updateInfo.xml with a newer, mandatory or installed version, or no file at all, and stores the
 * location in the application registry before calling Update. The Updater host refuses to close,
 * and RecordingDialog records each box kind and answers No. Stored update data and the registry
 * entry are cleared before and after every run so that cases do not see each other's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Configuration;
using ElvaVio.Reporting.Common;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels.Tests
{
    /// <summary>
    /// The update check that Log In and Check For Update run (ApplicationUpdater.Update): the
    /// update location comes from the registry, the answer from its updateInfo.xml, and the
    /// result decides whether the log-in goes on.
    /// </summary>
    public class ApplicationUpdaterTests
    {
        /// <summary>
        /// A newer version is offered and, once declined, the log-in goes on. A mandatory one shows
        /// a message and reports the skipped mandatory install. The installed version shows a
        /// message only when the check is forced. An unforced check right after another returns
        /// Skipped with no box. A missing file shows an error, and a remote host shows an error
        /// reported as critical.
        /// </summary>
        [Theory]
        [InlineData("newer", true, UpdateResult.None, "question")]
        [InlineData("mandatory", true, UpdateResult.SkippedMandatoryInstall, "message")]
        [InlineData("installed", true, UpdateResult.None, "message")]
        [InlineData("installed again", false, UpdateResult.Skipped, "")]
        [InlineData("missing", true, UpdateResult.None, "error")]
        [InlineData("foreign host", true, UpdateResult.IsCriticalError, "error")]
        public void TheUpdateCheckTellsTheLogInWhetherToGoOn(string definition, bool forceUpdateCheck, UpdateResult expected, string shown)
        {
            // Reading Provider first runs AddInServices' one-time setup, so the settings folder
            // and configuration exist before the updater is built.
            Assert.NotNull(AddInServices.Provider);
            string folder = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string installed = typeof(ProductUpdater).Assembly.GetName().Version.ToString();
            string version = definition == "newer" || definition == "mandatory" ? "99.0.0.0" : installed;
            // A mandatory installation date that has already passed makes the newer version a
            // mandatory update.
            string mandatory = definition == "mandatory" ? "<mandatoryInstallationDate>2020-01-01</mandatoryInstallationDate>" : string.Empty;
            // The missing case writes no file, so the check finds no definition at the location.
            if (definition != "missing")
            {
                File.WriteAllText(Path.Combine(folder, "updateInfo.xml"), "<updateInfo><version>" + version + "</version><releaseDate>2026-01-05</releaseDate>" + mandatory + "<userPackage>user/Setup.msi</userPackage></updateInfo>");
            }

            // The folder becomes a file URI ending in a separator, so updateInfo.xml resolves
            // inside that folder rather than beside it.
            string location = definition == "foreign host" ? "https://updates.elsewhere.example/office/" : new Uri(folder + Path.DirectorySeparatorChar).AbsoluteUri;
            ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.UpdateUrl, location);
            var dialog = new RecordingDialog();
            var updater = new Updater(dialog);
            // Clears stored update data first so an earlier check cannot make this one wait for
            // the check interval.
            updater.ClearUpdateData();
            try
            {
                if (definition == "installed again")
                {
                    // Checked a moment ago: the next automatic check waits for the check interval.
                    updater.Update(true);
                    // Only the boxes shown by the call under test are counted.
                    dialog.Shown.Clear();
                }

                // Shown lists the box kinds in order, joined with commas, and is empty when no box
                // appeared.
                Assert.Equal(expected, updater.Update(forceUpdateCheck));
                Assert.Equal(shown, string.Join(",", dialog.Shown));
            }
            finally
            {
                // The cleanup runs even when an assertion fails, so the registry never keeps the
                // test's update location.
                updater.ClearUpdateData();
                ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.UpdateUrl, string.Empty);
            }
        }

        /// <summary>
        /// The host's updater; the host vetoes closing, so no update launcher starts.
        /// </summary>
        private sealed class Updater : ApplicationUpdater
        {
            public Updater(IDialogClient dialogClient)
                : base(dialogClient, new ConfigurationManagerSettingsProvider())
            {
            }

            /// <summary>
            /// Cancelling the token vetoes closing, so accepting an update cannot start a launcher.
            /// CloseApplication throws so that any call to it fails the test.
            /// </summary>
            public override void BeforeClose(SimpleCancellationToken cancellationToken) => cancellationToken.Cancel();

            public override void CloseApplication() => throw new InvalidOperationException("The host must not close.");
        }

        /// <summary>
        /// Plays the user at the add-in's message boxes: notes each one and answers No.
        /// </summary>
        private sealed class RecordingDialog : IDialogClient
        {
            /// <summary>
            /// Box kinds in the order they were shown; the test compares them as one comma-joined
            /// string.
            /// </summary>
            public List<string> Shown { get; } = new List<string>();

            public void ShowMessage(string message) => this.Shown.Add("message");

            public void ShowError(string message) => this.Shown.Add("error");

            /// <summary>
            /// Answers No to every question, which declines an offered update.
            /// </summary>
            public bool GetYesNoInput(string message)
            {
                this.Shown.Add("question");
                return false;
            }

            /// <summary>
            /// The remaining dialogs throw, so a case that reaches one fails.
            /// </summary>
            public void ShowAboutForm() => throw new NotSupportedException();

            public void ShowUserSettingsDialog(IApplicationSettings applicationSettingsClient, ISharedSettingsClient sharedSettingsClient, ProductFeatures supportedFeatures, bool isSetValuesSupported, bool isLoggedIn) => throw new NotSupportedException();

            public bool? GetYesNoCancelInput(string message) => throw new NotSupportedException();

            public bool GetOkCancelInput(string message) => throw new NotSupportedException();

            public Task ShowMessageAsync(string message) => throw new NotSupportedException();

            public Task<string> ShowMessageAsync(ApplicationMessage message) => throw new NotSupportedException();

            public Task ShowErrorAsync(string message) => throw new NotSupportedException();

            public Task<bool> GetYesNoInputAsync(string message) => throw new NotSupportedException();

            public Task<bool?> GetYesNoCancelInputAsync(string message) => throw new NotSupportedException();

            public Task<bool> GetOkCancelInputAsync(string message) => throw new NotSupportedException();
        }
    }
}
