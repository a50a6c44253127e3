using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Configuration;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Common.Windows;

namespace ElvaVio.OfficeConnect.Clients.Windows
{
	/// <summary>
	/// Client for performing all post-login operations.
	/// </summary>
	public class LoginViewClient : ILoginViewClient
	{
		private string userName;
		private readonly IWebBrowserSizeTracker webBrowserSizeTracker;

		public LoginViewClient(IWebBrowserSizeTracker webBrowserSizeTracker)
		{
			this.webBrowserSizeTracker = webBrowserSizeTracker ?? throw new ArgumentNullException(nameof(webBrowserSizeTracker));
		}

		/// <summary>
		/// Gets or sets the parent window to use for child windows.
		/// </summary>
		public IWindowInfoProvider ParentWindowInfoProvider { get; set; }

		/// <summary>
		/// Provides user and login information.
		/// </summary>
		/// <param name="provider">Web login provider to use for authentication.</param>
		/// <param name="loginProviders">All available login providers.</param>
		/// <param name="connections">Available connections</param>
		/// <param name="preventLoginChange">If true, if the login type and credentials are defaulted.</param>
		/// <param name="showTenantSelection">If true, show tenant selection.</param>
		/// <exception cref="InvalidOperationException">Thrown when ParentWindowInfoProvider is not set prior to calling this method.</exception>
		public Interfaces.LoginResult GetCredential(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool showTenantSelection)
		{
			if (ParentWindowInfoProvider == null)
				throw new InvalidOperationException("The parent window info provider must be set before getting credentials.");

			// With login change prevented, the view model gets only the provider and no provider
			// or connection lists, so the user cannot switch connection.
			WebLoginViewModel viewModel = preventLoginChange ? new WebLoginViewModel(provider) { DisableConnectionChange = true } : new WebLoginViewModel(provider, loginProviders, connections, showTenantSelection);

			// The WPF window needs an STA thread; the helper runs it on one, blocking until the
			// dialog closes.
			EnsureThreadApartmentState(() =>
			{
				using (var webLoginForm = new WebLoginWindow(viewModel, webBrowserSizeTracker))
				{
				    // Parent lookup happens on the dialog's thread, so the provider must be usable
				    // from there.
				    webLoginForm.ShowDialog(ParentWindowInfoProvider.WindowHandle, true);
				    return webLoginForm;
				}
			});

			// The result is read from the view model the dialog filled in, after the dialog and
			// any helper thread have finished.
			return viewModel.Result;
		}

		public ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
		{
			if (loginProvider == null) throw new ArgumentNullException("loginProvider");
			if (connectionInfoClient == null) throw new ArgumentNullException("connectionInfoClient");

			ManageConnectionsViewModel connectionViewModel = new ManageConnectionsViewModel(loginProvider, connectionInfoClient);
			// Starts as false so a missing result still yields non-null; a null dialog result
			// would make the Value read below throw.
			bool? result = false;
			EnsureThreadApartmentState(() =>
			{
				var manageConnectionsWindow = new ManageConnectionsWindow(connectionViewModel);
				// Assigned inside the delegate, which may run on another thread; Join in the
				// helper makes the write visible before it is read.
				result = manageConnectionsWindow.ShowDialog(Win32Window.CurrentProcessWindow, true);
				return manageConnectionsWindow;
			});
			// Only a confirmed dialog produces a connection; any other outcome returns null.
			return result.Value ? connectionInfoClient.CreateConnectionWithPropertiesApplied(connectionViewModel.CurrentConnection) : null;
		}

		/// <summary>
		/// Gets a user credential by showing a login dialog.
		/// </summary>
		/// <param name="provider">Provider to use for authentication.</param>
		/// <param name="preventLoginChange">If true, if the login type and credentials are defaulted.</param>
		/// <exception cref="ArgumentNullException">Thrown when provider is null.</exception>
		public Interfaces.LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange)
		{
			if (provider == null) throw new ArgumentNullException("provider");

			string storedUserName = preventLoginChange ? ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName) : string.Empty;

			using (var loginForm = new LoginForm(ApplicationMessageBox.DefaultOwner, storedUserName, ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.AdaptivePlanningPassword), provider.CredentialFactory))
			{
				if (preventLoginChange)
				{
					// Uses the name from the last unlocked login in this instance; until one has
					// completed, the stored name is kept.
					loginForm.UserName = string.IsNullOrEmpty(userName) ? storedUserName : userName;
					loginForm.DisableUserName = true;
				}
				else
				{
					string rememberedUserName = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName);
					// A non-empty stored name means the user chose to remember it earlier, so the
					// box starts checked.
					loginForm.RememberUserName = !string.IsNullOrEmpty(rememberedUserName);

					if (string.IsNullOrEmpty(loginForm.UserName))
					{
						loginForm.UserName = string.IsNullOrEmpty(rememberedUserName) ? userName : rememberedUserName;
					}
				}

				var credential = loginForm.GetCredential() as UserCredential;

				if (!preventLoginChange)
				{
					// Stores an empty string when remembering is off, which clears a previously
					// saved name.
					ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName,
						loginForm.RememberUserName ? loginForm.UserName : string.Empty);

					// Kept only in memory so a later locked login can prefill it; null when the
					// dialog returned no user credential.
					userName = credential?.UserName;
				}

				return new Interfaces.LoginResult(credential);
			}
		}

		/// <summary>
		/// Shows a modal form and executes with an STA thread if currently executing in an MTA thread.
		/// </summary>
		/// <param name="showWindowAction">Delegate that, on success, returns the window whose dispatcher we want to shutdown.</param>
		private static void EnsureThreadApartmentState(Func<Window> showWindowAction)
		{
			// On an STA thread the window is shown directly and its dispatcher is left running.
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
			{
				showWindowAction();
			}
			else
			{
				//If the main thread is not STA, create a new thread and show the form with STA state.
				Thread thread = new Thread(() =>
				{
					var window = showWindowAction();
					// A dispatcher created on the temporary thread would otherwise stay alive
					// after the thread ends, so it is shut down here.
					window.Dispatcher.InvokeShutdown();
				});

				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				// Blocks the caller until the dialog closes, keeping the call synchronous either
				// way.
				thread.Join();
			}
		}
	}
}
