/*
 * Runs ProductUpdater.CheckForDetailedUpdate against an UpdateClient that writes updateInfo.xml to
 * a new temporary folder and points UpdateLocation at it. The client keeps the saved update data
 * in a field, so a second ProductUpdater built on the same client reads what the first saved; the
 * tests use this to stand for a new session. DisplayYesNoMessage records the question and answers
 * no, and both closing methods throw, so any path that would start an installation fails the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using Xunit;

namespace ElvaVio.OfficeConnect.Windows.Tests
{
    /// <summary>
    /// Check for Update (ribbon): the updater reads updateInfo.xml at the update location and
    /// compares it with the installed version.
    /// </summary>
    public class ProductUpdaterTests
    {
        private const string Newer = "<updateInfo><version>9.0.0.0</version><releaseDate>2026-01-05</releaseDate><machinePackage>machine/Setup.msi</machinePackage><userPackage>user/Setup.msi</userPackage></updateInfo>";

        [Theory]
        [InlineData(Newer, false, ProductUpdateCheckResult.UpdateAvailable)]
        [InlineData("<updateInfo><version>{installed}</version><releaseDate>2026-01-05</releaseDate><userPackage>user/Setup.msi</userPackage></updateInfo>", false, ProductUpdateCheckResult.NoUpdate)]
        // A newer version without a package for this installation scope is no update.
        [InlineData("<updateInfo><version>9.0.0.0</version><releaseDate>2026-01-05</releaseDate><userPackage>user/Setup.msi</userPackage></updateInfo>", true, ProductUpdateCheckResult.NoUpdate)]
        [InlineData("<other />", false, ProductUpdateCheckResult.Error)]
        [InlineData(null, false, ProductUpdateCheckResult.Error)]
        public void TheCheckComparesThePublishedDefinitionWithTheInstalledVersion(string updateInfo, bool machineInstallation, ProductUpdateCheckResult expected)
        {
            // The placeholder becomes the updater assembly's own version, so that case publishes
            // exactly the installed version; a null updateInfo stays null through ?. and means no
            // file is written.
            updateInfo = updateInfo?.Replace("{installed}", typeof(ProductUpdater).Assembly.GetName().Version.ToString());
            var client = new UpdateClient(updateInfo) { IsMachineInstallation = machineInstallation };

            DetailedUpdateInfo result = new ProductUpdater(client).CheckForDetailedUpdate(true);

            Assert.Equal(expected, result.UpdateCheckResult);
            // An error message is present exactly when the result is Error, and absent for
            // UpdateAvailable and NoUpdate.
            Assert.Equal(expected == ProductUpdateCheckResult.Error, result.ErrorMessage != null);
            if (updateInfo == null)
            {
                // A missing file is a failed check: it is recorded so the next check is not skipped.
                Assert.Contains("could not check for updates", result.ErrorMessage);
                // A non-forced check right after the failed one is not skipped: it runs again and
                // fails again.
                Assert.Equal(ProductUpdateCheckResult.Error, new ProductUpdater(client).CheckForDetailedUpdate(false).UpdateCheckResult);
            }
        }

        [Theory]
        [InlineData("https://evilplanning-updates.example/office/")]
        [InlineData("ftp://planning-updates.example/office/")]
        public void AnUpdateLocationOutsideTheUpdateDomainsOrSchemesIsACriticalError(string location)
        {
            // The definition itself would offer an update, so CriticalError comes only from the
            // location, either the host or the ftp scheme.
            var client = new UpdateClient(Newer) { UpdateLocation = new Uri(location) };

            DetailedUpdateInfo result = new ProductUpdater(client).CheckForDetailedUpdate(true);

            Assert.Equal(ProductUpdateCheckResult.CriticalError, result.UpdateCheckResult);
            Assert.NotNull(result.ErrorMessage);
        }

        [Fact]
        public void AnUpdateLocationWithoutATrailingSlashIsReadFromItsFolder()
        {
            var client = new UpdateClient(Newer);
            // LocalPath of the folder URI with its trailing separator trimmed gives a file URI
            // that ends in the folder name; updateInfo.xml must still be found inside that folder.
            client.UpdateLocation = new Uri(client.UpdateLocation.LocalPath.TrimEnd(Path.DirectorySeparatorChar));

            Assert.Equal(ProductUpdateCheckResult.UpdateAvailable, new ProductUpdater(client).CheckForDetailedUpdate(true).UpdateCheckResult);
        }

        [Fact]
        public void AMissingUpdateFolderIsAFailedCheck()
        {
            // The GUID-named folder is never created, while the definition written by the
            // constructor sits in the client's own folder.
            var client = new UpdateClient(Newer) { UpdateLocation = new Uri(Path.Combine(Path.GetTempPath(), "update-tests-missing-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar) };

            Assert.Equal(ProductUpdateCheckResult.Error, new ProductUpdater(client).CheckForDetailedUpdate(true).UpdateCheckResult);
        }

        [Fact]
        public void PostponingAnOfferIsRememberedAndTheNextCheckWithinTheIntervalIsSkipped()
        {
            // Setting an interval is what lets a later non-forced check be skipped.
            var client = new UpdateClient(Newer) { UpdateCheckInterval = 24 };

            var updater = new ProductUpdater(client);
            // The first non-forced check on a fresh client has no saved data, so the offer counts
            // as the first.
            Assert.True(updater.CheckForDetailedUpdate().IsFirstOffer);
            // TryInstallUpdate asks through DisplayYesNoMessage, which answers false, so the offer
            // is postponed and that question is the single recorded message.
            Assert.Equal(ProductUpdateResult.Postponed, updater.TryInstallUpdate());
            Assert.Single(client.Messages);

            // A new session reads the saved check data: checked recently, so no new check.
            Assert.Equal(ProductUpdateCheckResult.UpdateCheckSkipped, new ProductUpdater(client).CheckForDetailedUpdate().UpdateCheckResult);
            // A forced check ignores the interval but still reads the saved data, so it knows the
            // offer was seen and postponed.
            DetailedUpdateInfo forced = new ProductUpdater(client).CheckForDetailedUpdate(true);
            Assert.False(forced.IsFirstOffer);
            Assert.True(forced.HasBeenPostponed);
        }

        private sealed class UpdateClient : IUpdateClient
        {
            /// <summary>
            /// Each client gets its own GUID-named folder, so the cases never read each other's
            /// updateInfo.xml.
            /// </summary>
            private readonly string folder = Path.Combine(Path.GetTempPath(), "update-tests-" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// Holds whatever the updater saved; null until the first save and again after
            /// ClearUpdateData.
            /// </summary>
            private byte[] data;

            public UpdateClient(string updateInfo)
            {
                Directory.CreateDirectory(this.folder);
                if (updateInfo != null)
                {
                    File.WriteAllText(Path.Combine(this.folder, "updateInfo.xml"), updateInfo);
                }

                // The trailing separator makes the URI name the folder itself, so relative lookups
                // resolve inside it.
                this.UpdateLocation = new Uri(this.folder + Path.DirectorySeparatorChar);
            }

            public List<string> Messages { get; } = new List<string>();

            public string ApplicationName => "OfficeConnect";

            public Uri UpdateLocation { get; set; }

            public string CustomUpdateMessageSegment => string.Empty;

            public bool IsMachineInstallation { get; set; }

            public int? UpdateCheckInterval { get; set; }

            public void SaveUpdateData(byte[] data) => this.data = data;

            public byte[] GetUpdateData() => this.data;

            public void ClearUpdateData() => this.data = null;

            public void DisplayMessage(string message) => this.Messages.Add(message);

            public bool DisplayYesNoMessage(string message)
            {
                this.Messages.Add(message);
                return false;
            }

            public void CloseApplication() => throw new InvalidOperationException("The updater must not start.");

            public void BeforeClose(SimpleCancellationToken cancellationToken) => throw new InvalidOperationException("The updater must not start.");

            public bool IsUserAdmin() => false;
        }
    }
}
