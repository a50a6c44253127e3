/*
 * Shows a provider's login page in a WebView2 and watches three ways a sign-in can arrive: a
 * navigation to the provider's custom protocol, a completed navigation on an expected domain
 * (passing the URL alone, or the URL and page HTML, depending on WebLoginMode), and web messages
 * in WindowMessage mode. Each way passes a credential source to the view model, and on success
 * sets DialogResult to true, which closes the dialog. Choosing a connection, another login
 * provider or connection management also records a result in the view model and closes the dialog.
 * The window size is read from the size tracker and written back to it, keyed by the login URL,
 * and Dispose unhooks the handlers and ends tracking.
 */
namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ElvaVio.Common;
    using ElvaVio.Connection;
    using ElvaVio.OfficeConnect.Clients.Interfaces;
    using Microsoft.Web.WebView2.Core;

    /// <summary>
    /// Shows the login page of a web login provider. Once the page, its redirect or its message
    /// yields a credential, the window closes with a true dialog result; the outcome is in the
    /// view model's Result.
    /// </summary>
    public partial class WebLoginWindow : Window, IDisposable
    {
        private readonly WebLoginViewModel viewModel;
        private readonly IWebBrowserSizeTracker webBrowserSizeTracker;
        /// <summary>
        /// Captured once and used as the key for the size tracker.
        /// </summary>
        private readonly Uri loginUrl;
        /// <summary>
        /// Lets Dispose run only once.
        /// </summary>
        private bool disposed;

        public WebLoginWindow(WebLoginViewModel viewModel, IWebBrowserSizeTracker webBrowserSizeTracker)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            this.webBrowserSizeTracker = webBrowserSizeTracker ?? throw new ArgumentNullException(nameof(webBrowserSizeTracker));
            this.loginUrl = viewModel.LoginUrl;

            InitializeComponent();

            var provider = viewModel.Provider;
            Title = provider.LoginDisplay?.LogInLabel ?? ApplicationMessageBox.ApplicationName;
            MinWidth = provider.MinimumWindowWidth;
            MinHeight = provider.MinimumWindowHeight;

            // A size the user chose earlier for this page wins over the provider's suggestion.
            var (width, height) = this.loginUrl == null ? (0d, 0d) : webBrowserSizeTracker.GetSize(this.loginUrl);
            // A stored size of zero or less counts as no stored size.
            Width = width > 0 ? width : provider.SuggestedBrowserWidth;
            Height = height > 0 ? height : provider.SuggestedBrowserHeight;

            // The connection list ends with a button item that opens the connection management.
            foreach (var connection in viewModel.Connections)
            {
                var item = new ComboBoxItem { Content = connection.Name, Tag = connection };
                ConnectionsComboBox.Items.Add(item);
                // Matching by Id preselects the current connection. The SelectionChanged this
                // raises is ignored in ConnectionSelected because the window is not loaded yet.
                if (connection.Id == viewModel.CurrentConnection?.Id)
                {
                    ConnectionsComboBox.SelectedItem = item;
                }
            }

            var manageConnectionsButton = new Button { Content = Strings.ManageConnectionsButtonText, Command = new ActionCommand(_ => ManageConnections()) };
            // This row has no Tag, so selecting it does nothing in ConnectionSelected; only the
            // button's command acts.
            ConnectionsComboBox.Items.Add(new ComboBoxItem { Content = manageConnectionsButton });
            ConnectionsComboBox.Visibility = viewModel.ShowConnectionSelection ? Visibility.Visible : Visibility.Collapsed;
            LoginProvidersComboBox.ItemsSource = viewModel.OtherLoginProviders;
            LoginProvidersComboBox.Visibility = viewModel.ShowLoginProviderSelection ? Visibility.Visible : Visibility.Collapsed;

            WebView.NavigationStarting += HandleNavigationStarting;
            WebView.NavigationCompleted += HandleNavigationCompleted;
            WebView.WebMessageReceived += HandleWebMessageReceived;
            SizeChanged += HandleSizeChanged;

            // With no URL, no page is loaded.
            if (this.loginUrl != null)
            {
                WebView.Source = this.loginUrl;
            }
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            WebView.NavigationStarting -= HandleNavigationStarting;
            WebView.NavigationCompleted -= HandleNavigationCompleted;
            WebView.WebMessageReceived -= HandleWebMessageReceived;
            SizeChanged -= HandleSizeChanged;
            // Ends size tracking before the web view is disposed.
            this.webBrowserSizeTracker.CompleteTracking();
            WebView.Dispose();
        }

        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only sizes from after the window has loaded are stored.
            if (this.loginUrl != null && IsLoaded)
            {
                this.webBrowserSizeTracker.UpdateSize(this.loginUrl, ActualWidth, ActualHeight);
            }
        }

        private async void HandleNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Addresses that cannot be parsed as absolute URIs are ignored.
            if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri))
            {
                return;
            }

            // The redirect to the provider's own protocol carries the sign-in result; the web
            // view cannot open it, so it is taken here.
            if (this.viewModel.IsCustomProtocolRedirect(uri))
            {
                // Cancelling keeps the web view from trying to open the custom protocol itself.
                e.Cancel = true;
                await CompleteLoginAsync(new WebCredentialSource(uri, null));
            }
        }

        private async void HandleNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                // A cancelled navigation is the custom protocol redirect handled above.
                if (e.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled)
                {
                    ShowError(this.viewModel.Provider.LoginPageNavigationErrorMessage ?? Strings.LoginPageNavigationError);
                }

                return;
            }

            // The current page address, after any redirects.
            var pageUrl = WebView.Source;
            // Only pages of the provider's own domains may hand over a credential.
            if (pageUrl == null || !this.viewModel.Provider.IsExpectedDomain(pageUrl)
                || this.viewModel.Provider.WebLoginMode == WebLoginMode.WindowMessage)
            {
                return;
            }

            // In RedirectUrl mode only the URL is passed; otherwise the page HTML is passed as
            // well. Each successful load on an expected domain tries to finish the login, and if
            // no credential results the window stays open for the next page.
            if (this.viewModel.Provider.WebLoginMode == WebLoginMode.RedirectUrl)
            {
                await CompleteLoginAsync(new WebCredentialSource(pageUrl, null));
                return;
            }

            var pageBody = await WebView.GetDocumentHtmlAsync();
            await CompleteLoginAsync(new WebCredentialSource(pageUrl, pageBody));
        }

        private async void HandleWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Messages are taken only in WindowMessage mode, and only from an absolute source on
            // an expected domain.
            if (this.viewModel.Provider.WebLoginMode != WebLoginMode.WindowMessage
                || !Uri.TryCreate(e.Source, UriKind.Absolute, out var source)
                || !this.viewModel.Provider.IsExpectedDomain(source))
            {
                return;
            }

            // The message as JSON text; an empty message is ignored.
            var json = e.WebMessageAsJson;
            if (!string.IsNullOrEmpty(json))
            {
                await CompleteLoginAsync(new JsonCredentialSource(json));
            }
        }

        /// <summary>
        /// A false result leaves the window open without comment. A non-critical exception is
        /// logged, its message is shown, and the window stays open so the user can try again.
        /// </summary>
        private async System.Threading.Tasks.Task CompleteLoginAsync(ICredentialSource credentialSource)
        {
            try
            {
                if (await this.viewModel.TryCompleteLoginAsync(credentialSource))
                {
                    DialogResult = true;
                }
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex);
                ShowError(ex.Message);
            }
        }

        private void ShowError(string message)
        {
            // The error stays visible; nothing here hides it again.
            ErrorText.Text = message;
            ErrorText.Visibility = Visibility.Visible;
        }

        private void ConnectionSelected(object sender, SelectionChangedEventArgs e)
        {
            // IsLoaded skips the selection made in the constructor, and choosing the current
            // connection again does nothing.
            if (IsLoaded && (ConnectionsComboBox.SelectedItem as ComboBoxItem)?.Tag is ConnectionInfo connection && connection.Id != this.viewModel.CurrentConnection?.Id)
            {
                this.viewModel.SelectConnection(connection);
                DialogResult = true;
            }
        }

        private void LoginProviderSelected(object sender, SelectionChangedEventArgs e)
        {
            // Any selection closes the window; the list already leaves out the current provider.
            if (IsLoaded && LoginProvidersComboBox.SelectedItem is LoginProvider loginProvider)
            {
                this.viewModel.SelectLoginProvider(loginProvider);
                DialogResult = true;
            }
        }

        /// <summary>
        /// Invoked by the button in the last row of the connection list.
        /// </summary>
        private void ManageConnections()
        {
            this.viewModel.RequestManageConnections();
            DialogResult = true;
        }
    }
}
