/*
 * Checks the Reporting add-in's ribbon and dialogs through the Excel host, one HostProcess per
 * test. Each test runs a whole command script in one Run call ending in "quit", then searches the
 * captured output for ribbon dump lines, dialog titles and message texts. A ribbon button line
 * ends in " disabled" when the button is off, so enabled states are checked either by the absence
 * of that disabled line or by a label that changes with the log-in state. The log-in tests answer
 * the licence dialog and then the log-in form, in the order the add-in shows them.
 */
using System;
using System.IO;
using Xunit;

namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// Starts the Reporting add-in in the Excel host example, as Office starts it, and drives its
    /// ribbon with the user's typed commands.
    /// </summary>
    public sealed class ReportingAddInHostTests
    {
        [Fact]
        public void StartShowsTheRibbonWithOnlyTheLogInEnabled()
        {
            using (var host = new HostProcess())
            {
                // Only "ribbon" is typed, so the state checked is the one right after start-up.
                string output = host.Run("ribbon", "quit");

                Assert.Contains("CrossfireDesigner.ThisAddIn started", output);
                Assert.Contains("tab BriterelAnalyticsTab \"Office Connect\"", output);
                Assert.Contains("group ConnectionGroup \"Connection\"", output);
                Assert.Contains("button UserLoginButton \"Log In\"", output);
                // The enabled line is a prefix of the disabled one, so enabled is checked by the
                // disabled form being absent.
                Assert.DoesNotContain("button UserLoginButton \"Log In\" disabled", output);
                Assert.Contains("button UpdateElementsButton \"Update Elements\" disabled", output);
                Assert.Contains("button DocumentInfo \"Document Information\" disabled", output);
            }
        }

        [Fact]
        public void DecliningTheLicenceAgreementKeepsTheUserLoggedOut()
        {
            using (var host = new HostProcess())
            {
                // "Decline" answers the licence dialog, so the log-in form is never reached and no
                // credentials are typed.
                string output = host.Run("press UserLoginButton", "click Decline", "ribbon", "quit");

                Assert.Contains("dialog \"License Agreement\"", output);
                Assert.Contains("button UserLoginButton \"Log In\"", output);
                Assert.Contains("button UpdateElementsButton \"Update Elements\" disabled", output);
                Assert.DoesNotContain("button UserLoginButton \"Log Out\"", output);
            }
        }

        [Fact]
        public void LogInThroughTheLicenceAgreementAndTheLogInFormLogsInToTheMockInstance()
        {
            using (var host = new HostProcess())
            {
                // After log-in the same button reads "Log Out", so its label serves as the log-in
                // state in these checks.
                string output = host.Run("autoclick OK", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK", "ribbon", "quit");

                Assert.Contains("dialog \"Log In\"", output);
                Assert.Contains("button UserLoginButton \"Log Out\"", output);
                Assert.DoesNotContain("button UpdateElementsButton \"Update Elements\" disabled", output);
            }
        }

        [Fact]
        public void LogOutReturnsTheRibbonToTheLoggedOutState()
        {
            using (var host = new HostProcess())
            {
                // Pressing UserLoginButton a second time, while its label is "Log Out", logs the
                // user out again.
                string output = host.Run("autoclick OK", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK", "press UserLoginButton", "ribbon", "quit");

                Assert.Contains("button UserLoginButton \"Log In\"", output);
                Assert.Contains("button UpdateElementsButton \"Update Elements\" disabled", output);
                Assert.DoesNotContain("button UserLoginButton \"Log Out\"", output);
            }
        }

        [Fact]
        public void AboutShowsTheProductAndItsVersion()
        {
            using (var host = new HostProcess())
            {
                // Only the start of the version label is checked, so the test does not depend on
                // the installed version number.
                string output = host.Run("press AboutButton", "click OK", "quit");

                Assert.Contains("dialog \"About\"", output);
                Assert.Contains("Label \"OfficeConnect\"", output);
                Assert.Contains("Label \"Version ", output);
            }
        }

        [Fact]
        public void LicenseTermsShowTheLicenceAgreement()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run("press LicenseTermsButton", "click Accept", "quit");

                Assert.Contains("dialog \"License Agreement\"", output);
            }
        }

        [Fact]
        public void CheckForUpdateFindsNoNewerVersionThanTheInstalledOne()
        {
            using (var host = new HostProcess())
            {
                // "autoclick OK" closes the message box that reports the result of the update
                // check.
                string output = host.Run("autoclick OK", "press UpdateButton", "quit");

                Assert.Contains("No updates found.", output);
            }
        }

        [Fact]
        public void VerboseLoggingIsSwitchedOnAndOffAgain()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run("autoclick OK", "press ToggleVerboseLogging", "press ToggleVerboseLogging", "quit");

                // Ordinal search matches the message text exactly; the second search starts at the
                // enabled message, so the disabled message must come after it and the two presses
                // must be reported in order.
                int enabled = output.IndexOf("Verbose logging is enabled.", StringComparison.Ordinal);
                // Passing output as the user message makes a failing assertion show the whole host
                // transcript.
                Assert.True(enabled >= 0, output);
                Assert.True(output.IndexOf("Verbose logging is disabled.", enabled, StringComparison.Ordinal) > enabled, output);
            }
        }

        [Fact]
        public void RestoreHiddenSheetsShowsTheAddInsLocationMapSheets()
        {
            using (var host = new HostProcess())
            {
                string workbook = Path.Combine(host.HomeDirectory, "report.xml");
                // Writes a workbook in the host's XML form with one visible sheet and three hidden
                // ones: two use the add-in's sheet names, one hidden and one very hidden, and
                // Notes uses a name the add-in does not.
                File.WriteAllText(workbook, "<workbook activeSheet=\"Report\"><worksheet name=\"Report\" /><worksheet name=\"CrossfireHiddenWorksheet\" visible=\"xlSheetHidden\" /><worksheet name=\"HighlightLocations\" visible=\"xlSheetVeryHidden\" /><worksheet name=\"Notes\" visible=\"xlSheetHidden\" /></workbook>");

                string output = host.Run("open \"" + workbook + "\"", "press RestoreHiddenSheets", "sheets", "quit");

                // After the command both add-in sheets must be listed with no "(hidden)" mark,
                // while Notes keeps its hidden state, so only the add-in's own sheets are brought
                // back.
                Assert.Contains("  CrossfireHiddenWorksheet\n", output.Replace("\r", string.Empty));
                Assert.Contains("  HighlightLocations\n", output.Replace("\r", string.Empty));
                Assert.Contains("  Notes (hidden)", output);
            }
        }
    }
}
