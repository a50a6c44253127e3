/*
 * Drives ApplicationSession against the mock data adapter through log-in, per-workbook data
 * sessions, log-out, a cancelled log-in, a cancelled instance change and a relative calendar
 * resolution. Each test builds its session with BuildSession, which loads configuration and
 * registers the same service extensions as the add-in. AnsweringLoginView stands in for the log-in
 * form, and its Prompts count shows whether Initialize asked for credentials or reused kept ones.
 * Tests that log in end with InvalidateSession and Close(true), so no credential is kept from one
 * test to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Reporting.DataAdapter.Mock;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Controller.Tests
{
    /// <summary>
    /// Logs in to the mock adapter (049) through the controller's application session, built from
    /// the same registrations as the Reporting add-in's general container.
    /// </summary>
    public class ApplicationSessionTests
    {
        /// <summary>
        /// Set before any session is built, so the files this session reads and writes start out
        /// new for each test.
        /// </summary>
        public ApplicationSessionTests()
        {
            // The user's settings files (shared.config, connections.config) go to a folder of this
            // test's own (Mono finds the application data folder through XDG_CONFIG_HOME).
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "controller-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void LoggingInOpensOneDataSessionPerWorkbookOnTheMockInstanceAndLoggingOutForgetsTheCredential()
        {
            var login = new AnsweringLoginView();
            ApplicationSession session = BuildSession(login);
            var book = new StringIdentity(Guid.NewGuid().ToString());
            // Before Initialize there is no logged-in session, so a request for a data session
            // gives null and opens nothing.
            Assert.Null(session.GetDataSession(book));

            Assert.True(session.Initialize());
            Assert.True(session.IsLoggedIn);
            Assert.Equal("North America", session.CurrentInstance.Name);

            DataSession dataSession = session.GetDataSession(book);
            // Data sessions are keyed by workbook identity: the same identity gives back the same
            // object, and a new identity opens another one.
            Assert.Same(dataSession, session.GetDataSession(book));
            Assert.NotSame(dataSession, session.GetDataSession(new StringIdentity(Guid.NewGuid().ToString())));
            // An Accounts tree among the mock adapter's elements shows that the data session
            // reached the adapter.
            Assert.Contains(dataSession.GetElements().ElementTrees, t => t.Value.Name == "Accounts");
            Assert.True(dataSession.IsValid);

            // A workbook that closes gives up its session; the next request opens a new one.
            session.CloseDataSession(book);
            Assert.False(dataSession.IsValid);
            // After CloseDataSession the old object is invalid and a request for the same workbook
            // opens a fresh one.
            Assert.NotSame(dataSession, session.GetDataSession(book));

            // Log Out (LogOnViewModel): the session is invalidated and closed with the shared
            // credentials, so the next log-in asks the user again.
            session.InvalidateSession();
            session.Close(true);
            Assert.False(session.IsLoggedIn);
            Assert.Null(session.CurrentInstance);

            // The count is taken after log-out. The check below then shows that the second
            // Initialize asked the login view exactly once more and did not reuse a credential.
            int prompts = login.Prompts;
            Assert.True(session.Initialize());
            Assert.Equal(prompts + 1, login.Prompts);
            session.InvalidateSession();
            session.Close(true);
        }

        [Fact]
        public void CancellingTheLogInFormLeavesTheUserLoggedOut()
        {
            var login = new AnsweringLoginView { Cancels = true };
            ApplicationSession session = BuildSession(login);
            // No credential kept from an earlier log-in.
            session.Close(true);

            // With Cancels set, the login view returns a result with no credential. Initialize
            // gives false after a single prompt, and no data session can be opened afterwards.
            Assert.False(session.Initialize());
            Assert.Equal(1, login.Prompts);
            Assert.False(session.IsLoggedIn);
            Assert.Null(session.GetDataSession(new StringIdentity(Guid.NewGuid().ToString())));
        }

        [Fact]
        public void AnInstanceChangeThatIsCancelledLeavesTheCurrentInstanceAsItWas()
        {
            ApplicationSession session = BuildSession(new AnsweringLoginView());
            Assert.True(session.Initialize());
            DataSession dataSession = session.GetDataSession(new StringIdentity(Guid.NewGuid().ToString()));
            DataInstance current = dataSession.DataInstance;
            // A property value of the mock instance; the check below shows it was not added to the
            // current instance.
            var color = new MockInstancePropertyValueIdentity(MockInstancePropertyIdentity.ColorIdentity, "color1");
            // The handler cancels every change, so SetNewInstance has to stop before it replaces
            // the instance or changes its property values.
            dataSession.DataInstanceChanging += (sender, e) => e.IsCanceled = true;

            dataSession.SetNewInstance(current, new[] { color });

            Assert.Same(current, dataSession.DataInstance);
            Assert.DoesNotContain(color, current.PropertyValues);
            session.InvalidateSession();
            session.Close(true);
        }

        [Fact]
        public async Task ARelativeDatePartWithoutAYearResolvesWithinTheYearOfTheReportDate()
        {
            ApplicationSession session = BuildSession(new AnsweringLoginView());
            Assert.True(session.Initialize());
            DataSession dataSession = session.GetDataSession(new StringIdentity(Guid.NewGuid().ToString()));
            // The first child of the Custom Calendar tree is a year, and that year's first child
            // is a quarter.
            var yearNode = dataSession.GetElements().ElementTrees.Single(t => t.Value.Name == "Custom Calendar").Children.First();
            var year = (ReportCalendarElement)yearNode.Value;
            var quarter = (ReportCalendarElement)yearNode.Children.First().Value;
            // Built from the quarter and the year's duration type. As the test name says, it fixes
            // no year of its own, so the resolver has to take the year from the date passed to it.
            var currentQuarter = new DatePartCalendarElementIdentity(0, true, quarter, year.DurationType);

            // The calendar manager is passed as both constructor arguments. The report date is the
            // quarter's own end date, so the current quarter must resolve to that same quarter:
            // exactly one identity, the quarter's id.
            var resolved = await new CalendarElementResolver(dataSession.CalendarManager, dataSession.CalendarManager)
                .GetResolvedCalendarIdentitySetAsync(new[] { currentQuarter }, quarter.EndDate);

            Assert.Equal(quarter.CalendarElementId, Assert.Single(resolved.FilteredIdentities));
            session.InvalidateSession();
            session.Close(true);
        }

        /// <summary>
        /// Loads configuration into the settings provider before registering it, so services
        /// resolved from the container get a provider that is already initialized.
        /// </summary>
        private static ApplicationSession BuildSession(ILoginViewClient loginViewClient)
        {
            // The adapters are found in the DataAdapters folder of the working folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var settingsProvider = new ConfigurationManagerSettingsProvider();
            ClientInitialization.InitializeConfiguration(settingsProvider, "ElvaVio.OfficeConnect.Reporting.Controller.Tests", 1);

            var services = new ServiceCollection();
            services.AddSingleton(settingsProvider);
            services.AddSharedClients();
            services.AddDocumentManagers();
            services.AddControllers();
            services.RegisterCommonServices();
            services.AddWindowsClients();
            // A single AuthenticationStatusProvider object is registered under both the class and
            // the interface, so code that asks for either one sees the same status.
            services.AddSingleton<AuthenticationStatusProvider>();
            services.AddSingleton<IAuthenticationStatusProvider>(p => p.GetService<AuthenticationStatusProvider>());
            // Registered after AddWindowsClients; when the Microsoft container resolves a single
            // service it returns the last registration, so this login view is the one the session
            // uses.
            services.AddSingleton(loginViewClient);
            return services.BuildServiceProvider().GetService<ApplicationSession>();
        }

        /// <summary>
        /// Plays the user at the log-in form: enters a user name and password.
        /// </summary>
        private sealed class AnsweringLoginView : ILoginViewClient
        {
            /// <summary>
            /// Counts every call to the user-name-and-password overload, whether cancelled or not.
            /// </summary>
            public int Prompts { get; private set; }

            public bool Cancels { get; set; }

            public LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange)
            {
                this.Prompts++;
                // The log-in form gives no credential when it is cancelled.
                return new LoginResult(this.Cancels ? null : new UserCredential("mock.user", "secret"));
            }

            /// <summary>
            /// The other log-in path and ManageConnections throw, so any call to them fails the
            /// test at once.
            /// </summary>
            public LoginResult GetCredential(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool showTenantSelection)
            {
                throw new NotSupportedException("The mock adapter logs in with a user name and password.");
            }

            public ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
            {
                throw new NotSupportedException();
            }
        }
    }
}
