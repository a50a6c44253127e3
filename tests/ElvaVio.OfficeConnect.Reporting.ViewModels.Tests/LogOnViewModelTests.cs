/*
 * Tests LogOnViewModel, whose Execute logs in or out through the shared AddInServices session
 * depending on its current state. Each test first logs the shared session out, then builds the
 * view model with a licence answer and a stub updater whose expiry and update result the test
 * chooses. The first test counts login prompts and updater messages to show that a refused log-in
 * never reaches the prompt. The second test logs in, then uses the LogOffStarted event to show
 * that a handler can cancel log-out.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels.Tests
{
    /// <summary>
    /// The Log In / Log Out button (LogOnViewModel) over the controller's session on the mock
    /// adapter: the licence, the version expiry and the update check decide whether the user
    /// is asked to log in.
    /// </summary>
    public class LogOnViewModelTests
    {
        /// <summary>
        /// Each case has one reason to refuse: an update in progress where log-in during updates is
        /// not allowed, a skipped mandatory install, a critical update error, an expired version,
        /// or a licence not accepted.
        /// </summary>
        [Theory]
        [InlineData(true, false, UpdateResult.IsUpdating, false)]
        [InlineData(true, false, UpdateResult.SkippedMandatoryInstall, true)]
        [InlineData(true, false, UpdateResult.IsCriticalError, true)]
        [InlineData(true, true, UpdateResult.None, true)]
        [InlineData(false, false, UpdateResult.None, true)]
        public void LogInIsRefusedWithoutTheLicenceOrWithAnExpiredVersionOrAnUpdateInTheWay(bool eulaAccepted, bool expired, UpdateResult updateResult, bool allowLoginDuringUpdate)
        {
            // Starting logged out makes Execute a log-in attempt.
            LogOut();
            // Prompt count before Execute; it must stay the same, showing that no login dialog was
            // opened.
            int prompts = AddInServices.Login.Prompts;
            var updater = new StubUpdater(expired, updateResult);
            var viewModel = new LogOnViewModel(new Eula(eulaAccepted), AddInServices.Session, allowLoginDuringUpdate);
            viewModel.SetApplicationUpdater(updater);

            viewModel.Execute();

            Assert.False(viewModel.IsLoggedIn);
            Assert.Equal(prompts, AddInServices.Login.Prompts);
            // Only the expired case sends exactly one message through the updater.
            Assert.Equal(expired ? 1 : 0, updater.Messages);
            // The button stays enabled after a refusal.
            Assert.True(viewModel.IsEnabled);
        }

        [Fact]
        public void LogInDuringAnUpdateWhereAllowedAndLogOutUnlessAHandlerKeepsTheSession()
        {
            LogOut();
            var viewModel = new LogOnViewModel(new Eula(true), AddInServices.Session, true);
            // IsUpdating does not block log-in when the constructor's third argument allows log-in
            // during an update.
            viewModel.SetApplicationUpdater(new StubUpdater(false, UpdateResult.IsUpdating));

            // After logging in, the environment telemetry reads the host executable's version
            // resource; under Mono the host is mono-sgen, which has none, so that step throws.
            Exception error = Record.Exception(() => viewModel.Execute());
            // Any other exception fails the test, with the error text as the message.
            Assert.True(error == null || error.StackTrace.Contains("TrackEnvironmentTelemetry"), error?.ToString());
            Assert.True(viewModel.IsLoggedIn);
            Assert.True(viewModel.IsEnabled);

            // While logged in, Execute is a log-out attempt; this handler cancels it, so the
            // session stays.
            EventHandler<LogOffStartedEventArgs> keep = (sender, e) => e.Cancel = true;
            viewModel.LogOffStarted += keep;
            viewModel.Execute();
            Assert.True(viewModel.IsLoggedIn);

            // Without the handler, log-out goes through and also clears the session's current
            // instance.
            viewModel.LogOffStarted -= keep;
            viewModel.Execute();
            Assert.False(viewModel.IsLoggedIn);
            Assert.Null(AddInServices.Session.CurrentInstance);
        }

        /// <summary>
        /// Invalidates and closes the shared session only when it is logged in, so the next Execute
        /// is always a log-in.
        /// </summary>
        private static void LogOut()
        {
            if (AddInServices.Session.IsLoggedIn)
            {
                AddInServices.Session.InvalidateSession();
                AddInServices.Session.Close(false);
            }
        }

        private sealed class Eula : IEulaCheckClient
        {
            public Eula(bool accepted)
            {
                this.IsEulaAccepted = accepted;
            }

            public bool IsEulaAccepted { get; }
        }

        /// <summary>
        /// The host's updater (ExcelApplicationUpdater) with the update check's answer given.
        /// </summary>
        private sealed class StubUpdater : ApplicationUpdater
        {
            private readonly bool expired;
            private readonly UpdateResult updateResult;

            public StubUpdater(bool expired, UpdateResult updateResult)
                : base(new DialogClient(), new ConfigurationManagerSettingsProvider())
            {
                this.expired = expired;
                this.updateResult = updateResult;
            }

            /// <summary>
            /// Counts DisplayMessage calls instead of showing them.
            /// </summary>
            public int Messages { get; private set; }

            public override bool IsVersionExpired() => this.expired;

            public override UpdateResult Update(bool forceUpdateCheck) => this.updateResult;

            public override void DisplayMessage(string message) => this.Messages++;

            /// <summary>
            /// Overridden with an empty body, so a call to it has no effect here.
            /// </summary>
            public override void CloseApplication()
            {
            }
        }
    }
}
