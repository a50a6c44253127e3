using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common.Tests
{
    /// <summary>
    /// Every call the add-in makes to its data adapter runs through the action executer that the
    /// add-in registers; here the calls go to the mock adapter after a log-in, and the call fails
    /// once with each kind of adapter error.
    /// </summary>
    public class DataAdapterActionExecuterTests
    {
        private static readonly Lazy<IServiceProvider> Services = new Lazy<IServiceProvider>(LogIn);

        public enum Failure
        {
            General,
            GeneralOnlyLoginHandled,
            ElementsVersion,
            ConnectionRetried,
            ConnectionNotRetried,
            SessionTimeout,
            Canceled,
            Authorization,
            Authentication,
        }

        /// <summary>
        /// A general adapter error is shown to the user and the call gives no result, unless the
        /// caller handles it itself; a version conflict always reaches the caller; a retryable
        /// connection error, a session time-out and a lost authorization or authentication are
        /// retried (after a new log-in for the last two) and the call then succeeds; a cancelled
        /// call gives no result.
        /// </summary>
        [Theory]
        [InlineData(Failure.General, false, 0, 1, 1)]
        [InlineData(Failure.GeneralOnlyLoginHandled, true, 0, 0, 1)]
        [InlineData(Failure.ElementsVersion, true, 0, 0, 1)]
        [InlineData(Failure.ConnectionRetried, false, 42, 1, 2)]
        [InlineData(Failure.ConnectionNotRetried, false, 0, 1, 1)]
        [InlineData(Failure.SessionTimeout, false, 42, 0, 2)]
        [InlineData(Failure.Canceled, false, 0, 0, 1)]
        [InlineData(Failure.Authorization, false, 42, 1, 2)]
        [InlineData(Failure.Authentication, false, 42, 0, 2)]
        public async Task AnAdapterCallThatFailsOnce(Failure failure, bool throws, int result, int errorsShown, int calls)
        {
            var services = Services.Value;
            var messages = new RecordingMessages();
            // As the add-in registers it (AddWindowsClients), with the messages recorded.
            var executer = new DataAdapterActionExecuter(services.GetService<ICredentialProvider>(), services.GetService<IPersistedCredentialStore>(), messages, services.GetService<IAuthenticationStatusProvider>());
            var connectionInfo = await services.GetService<IGetConnectionInfoClient>().GetConnectionInfoAsync();
            int called = 0;

            Task<int> Action(DataAdapterActionArguments arguments)
            {
                Assert.NotNull(arguments.DataAdapter);
                if (++called > 1)
                {
                    return Task.FromResult(42);
                }

                switch (failure)
                {
                    case Failure.General:
                    case Failure.GeneralOnlyLoginHandled:
                        throw new DataAdapterException("general");
                    case Failure.ElementsVersion:
                        throw new ElementsVersionException("version");
                    case Failure.ConnectionRetried:
                        throw new ConnectionException("connection", null, true);
                    case Failure.ConnectionNotRetried:
                        throw new ConnectionException("connection", null, false);
                    case Failure.SessionTimeout:
                        throw new SessionTimeoutException("timeout");
                    case Failure.Canceled:
                        throw new OperationCanceledException();
                    case Failure.Authorization:
                        throw new AuthorizationException("authorization");
                    default:
                        throw new AuthenticationException("authentication");
                }
            }

            Task<int> call = executer.Execute(Action, services.GetService<IDataAdapterAccessor>(), 0, connectionInfo, failure == Failure.GeneralOnlyLoginHandled);
            if (throws)
            {
                await Assert.ThrowsAnyAsync<DataAdapterException>(() => call);
            }
            else
            {
                Assert.Equal(result, await call);
            }

            Assert.Equal(errorsShown, messages.Errors.Count);
            Assert.Equal(calls, called);
        }

        private static IServiceProvider LogIn()
        {
            // The user's settings files go to a folder of this test's own (Mono finds the
            // application data folder through XDG_CONFIG_HOME); the adapters are found in the
            // DataAdapters folder of the working folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "services-common-tests-" + Guid.NewGuid().ToString("N")));
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var settingsProvider = new ConfigurationManagerSettingsProvider();
            ClientInitialization.InitializeConfiguration(settingsProvider, "ElvaVio.OfficeConnect.Reporting.Services.Common.Tests", 1);

            var services = new ServiceCollection();
            services.AddSingleton(settingsProvider);
            services.AddSharedClients();
            services.AddDocumentManagers();
            services.AddControllers();
            services.RegisterCommonServices();
            services.AddWindowsClients();
            services.AddSingleton<AuthenticationStatusProvider>();
            services.AddSingleton<IAuthenticationStatusProvider>(p => p.GetService<AuthenticationStatusProvider>());
            services.AddSingleton<ILoginViewClient>(new AnsweringLoginView());
            var provider = services.BuildServiceProvider();
            if (!provider.GetService<ApplicationSession>().Initialize())
            {
                throw new InvalidOperationException("The log-in to the mock adapter failed.");
            }

            return provider;
        }

        /// <summary>
        /// Stands where the add-in's DataAdapterClient shows the executer's messages to the user:
        /// records the errors shown.
        /// </summary>
        private sealed class RecordingMessages : IDataAdapterMessageClient
        {
            public List<string> Errors { get; } = new List<string>();

            public Task HandleMessage(string message) => throw new NotSupportedException(message);

            public Task HandleErrorMessage(string message)
            {
                this.Errors.Add(message);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Plays the user at the log-in form: enters a user name and password.
        /// </summary>
        private sealed class AnsweringLoginView : ILoginViewClient
        {
            public LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange) =>
                new LoginResult(new UserCredential("mock.user", "secret"));

            public LoginResult GetCredential(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool showTenantSelection) =>
                throw new NotSupportedException();

            public ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient) =>
                throw new NotSupportedException();
        }
    }
}
