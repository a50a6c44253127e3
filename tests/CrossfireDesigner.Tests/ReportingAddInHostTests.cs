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
                string output = host.Run("ribbon", "quit");

                Assert.Contains("CrossfireDesigner.ThisAddIn started", output);
                Assert.Contains("tab BriterelAnalyticsTab \"Office Connect\"", output);
                Assert.Contains("group ConnectionGroup \"Connection\"", output);
                Assert.Contains("button UserLoginButton \"Log In\"", output);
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
                string output = host.Run("autoclick OK", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK", "ribbon", "quit");

                Assert.Contains("dialog \"Log In\"", output);
                Assert.Contains("button UserLoginButton \"Log Out\"", output);
                Assert.DoesNotContain("button UpdateElementsButton \"Update Elements\" disabled", output);
            }
        }
    }
}
