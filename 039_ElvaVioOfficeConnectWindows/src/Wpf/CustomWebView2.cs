using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Windows.Configuration;
using ElvaVio.OfficeConnect.Windows.Wpf.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using static System.StringComparison;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    /// <summary>
    /// This class overrides some of the behavior and properties of the base
    /// WebView2Control
    /// </summary>
    [SuppressMessage("Design", "CA1010:Generic interface should also be implemented", Justification = "The check is useful when a user wants to check !=null")]
    [CLSCompliant(false)]
    public class CustomWebView2 : WebView2
    {
        #region Public dependency properties

        /// <summary>
        /// Indicates whether the browser shortcuts are enabled.
        /// If this is true, when a shortcut key is pressed while the web control
        /// has focus, the action of the WebBrowser (if any) will take effect.
        /// (Ex: F5 => Refresh) If this is set to false, the shortcuts
        /// won't have any effect
        /// </summary>
        public static readonly DependencyProperty WebBrowserShortcutsEnabledProperty =
          DependencyProperty.Register("WebBrowserShortcutsEnabled", typeof(bool),
            typeof(CustomWebView2), new UIPropertyMetadata(true));

        /// <summary>
        /// Indicates whether the web browser context menu is enabled.
        /// </summary>
        public static readonly DependencyProperty IsWebBrowserContextMenuEnabledProperty =
            DependencyProperty.Register("IsWebBrowserContextMenuEnabled", typeof(bool),
            typeof(CustomWebView2), new UIPropertyMetadata(true));

        #endregion

        #region Constants

        /// <summary>
        /// Each script result comes back JSON-encoded, so this one yields a quoted, escaped string
        /// that GetDocumentHtmlAsync has to unwrap.
        /// </summary>
        private const string GetDocumentHtmlJs = "new XMLSerializer().serializeToString(document)";
        /// <summary>
        /// The scroll size is read from the body, so a page without a body gives a result that does
        /// not parse as a number, and the caller then gets 0.
        /// </summary>
        private const string GetDocumentWidthJs = "document.body.scrollWidth";
        private const string GetDocumentHeightJs = "document.body.scrollHeight";
        private const string GetDocumentActiveTagNameJs = "document.activeElement.tagName";

        /// <summary>
        /// The page polls every 100 ms until an element with the given id exists, then posts one
        /// ElementLoaded message. If the element never appears, the interval keeps running for the
        /// life of the page.
        /// </summary>
        private const string WaitForElementExistsJs =
        @"function waitForElement(id, successFunc) {
            var intervalId = setInterval(function () {
                if (document.getElementById(id)) {
                    clearInterval(intervalId);
                    successFunc();
                }
            }, 100);
        } waitForElement(""##ELEMENTID##"", function () { 
        window.chrome.webview.postMessage('{ ""event"": ""ElementLoaded""}')});";
        #endregion

        #region Public properties

        /// <summary>
        /// Indicates whether the hosted with web app can open its own dev tools.
        /// </summary>
        public bool AllowDevTools { get; set; }

        /// <summary>
        /// Indicates whether the browser shortcuts are enabled.
        /// If this is true, when a shortcut key is pressed while the web control
        /// has focus, the action of the WebBrowser (if any) will take effect.
        /// (Ex: F5 => Refresh) If this is set to false, the shortcuts
        /// won't have any effect
        /// </summary>
        public bool WebBrowserShortcutsEnabled
        {
            get => (bool)GetValue(WebBrowserShortcutsEnabledProperty);
            set => SetValue(WebBrowserShortcutsEnabledProperty, value);
        }

        /// <summary>
        /// Indicates whether the web browser context menu is enabled.
        /// </summary>
        public bool IsWebBrowserContextMenuEnabled
        {
            get => (bool)GetValue(IsWebBrowserContextMenuEnabledProperty);
            set => SetValue(IsWebBrowserContextMenuEnabledProperty, value);
        }

        /// <summary>
        ///  Indicates whether set 'X-Custom-App-Name' custom Http header.
        /// </summary>
        private static bool EnableCustomHttpHeader
        {
            get
            {
                // The registry is read once per process. After that, every instance uses the
                // cached value until the process restarts.
                if (enableCustomHttpHeader != null)
                {
                    return enableCustomHttpHeader.Value;
                }

                // A per-machine install reads from the machine hive and a per-user install from
                // the user hive, so the setting has to be written where the installer type expects
                // it.
                var registryHive = ConfigurationInfo.Instance.IsMachineInstallation
                    ? RegistryHive.LocalMachine
                    : RegistryHive.CurrentUser;

                // A missing entry defaults to false, so requests go out without the header.
                var value = RegistryUtility.GetValue("SOFTWARE\\ElvaVio",
                    ApplicationRegistry.Entry.EnableCustomHttpHeader, false, registryHive, GetRegistryView(registryHive));

                // The conversion throws if the stored text is not a boolean. Because the cache is
                // then left unset, every later request reads the registry again and throws again.
                enableCustomHttpHeader = Convert.ToBoolean(value, CultureInfo.CurrentCulture);
                return enableCustomHttpHeader.Value;
            }
        }

        #endregion

        #region Public methods

        public CustomWebView2()
        {
            // Setting the data folder only takes effect if it is done before the core is created.
            // Cookies and cache then live in the user's local app folder and not next to the host
            // executable.
            CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = ProductInfo.LocalApplicationDataFolder };
            CoreWebView2InitializationCompleted += HandleCoreWebView2InitializationCompleted;
        }

         /// <summary>
         /// The function is for use in a script that should be 
         /// inserted into the WebView object before any of the WebView’s own script runs.
         /// This is implemented because of a limitation of WebView2 that
         /// it awaits the document is fully loaded and then invoked navigation.
         /// More information can be find here:
         /// https://stackoverflow.com/questions/68088978/how-to-handle-scripting-events-when-page-is-still-loading-in-teh-web2-library?answertab=votes#tab-top
         /// </summary>
         /// <param name="elementId"> element that must wait until it's created </param>
         /// <returns> A task that completes when the script has been added; the script posts an 'ElementLoaded' message once the element exists</returns>
        public async Task AddWaitForElementCreatedScriptAsync(string elementId)
        {
            // This only checks that a Source has been assigned. CoreWebView2 can still be null
            // before initialization completes, and the call below would then fail.
            if(Source == null) {
                throw new WebView2SourceNotInitializedException();
            }
            var script = WaitForElementExistsJs.Replace("##ELEMENTID##", elementId);
            // The script runs on every later document created in this view, not just the current
            // one, so calling this twice registers two pollers.
            await CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script).ConfigureAwait(false);
        }

        public async Task<double> GetBodyScrollWidthAsync()
        {
            // Dispatcher.Invoke returns the inner task, which is awaited outside the dispatcher,
            // so the script call always starts on the UI thread whatever thread the caller is on.
            double width = await Dispatcher.Invoke(async () =>
            {
                if (Source == null)
                {
                    throw new WebView2SourceNotInitializedException();
                }

                var widthString = await ExecuteScriptAsync(GetDocumentWidthJs).ConfigureAwait(false);
                // NumberStyles.Any with the invariant culture accepts forms such as "1280" or
                // "1280.5" regardless of the user's locale. A failure to parse is logged and gives
                // 0, not an exception.
                if (!double.TryParse(widthString, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedWidth))
                {
                    Logger.WriteWarning($"The value of 'document.body.scrollWidth' is '{widthString}' and can't be parsed to double.");
                    return 0;
                }

                return parsedWidth;
            }).ConfigureAwait(false);
            return width;
        }

        public async Task<double> GetBodyScrollHeightAsync()
        {
            double height = await Dispatcher.Invoke(async () =>
            {
                if (Source == null)
                {
                    throw new WebView2SourceNotInitializedException();
                }

                var heightString = await ExecuteScriptAsync(GetDocumentHeightJs).ConfigureAwait(false);
                if (!double.TryParse(heightString, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var parsedHeight))
                {
                    Logger.WriteWarning($"The value of 'document.body.scrollHeight' is '{heightString}' and can't be parsed to double.");
                    return 0;
                }

                return parsedHeight;
            }).ConfigureAwait(false);
            return height;
        }

        /// <summary>
        /// Retrieves the document's HTML text.
        /// </summary>
        /// <returns>Document's HTML text.</returns>
        public async Task<string> GetDocumentHtmlAsync()
        {
            // An empty result is returned unchanged. Any other result is unescaped and stripped of
            // its surrounding quotes.
            string html = await Dispatcher.Invoke(async () =>
            {
                if (Source == null)
                {
                    throw new WebView2SourceNotInitializedException();
                }

                var htmlResult = await ExecuteScriptAsync(GetDocumentHtmlJs).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(htmlResult))
                {
                    // Unescaping comes before the quote trim, which turns a result like
                    // "\"<html>\\n</html>\"" into <html> followed by a newline, then </html>.
                    // Trimming assumes the result starts and ends with a quote character.
                    htmlResult = Regex.Unescape(htmlResult);
                    htmlResult = htmlResult.Remove(0, 1);
                    htmlResult =  htmlResult.Remove(htmlResult.Length - 1, 1);
                }

                return htmlResult;
            }).ConfigureAwait(false);
            return html;
        }

        /// <summary>
        /// Clears the cookies used by the WebBrowser component
        /// </summary>
        public void ClearCookies()
        {
            CoreWebView2?.CookieManager.DeleteAllCookies();
        }

        /// <summary>
        /// Raises the System.Windows.UIElement.PreviewKeyDown routed event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e), "KeyEventArgs instance cannot be null");
            }
            if (!WebBrowserShortcutsEnabled)
            {
                // Handled is only ever set to true here, never reset, so a key already handled
                // upstream stays handled.
                e.Handled = ShouldIgnoreKeyPressed(e.Key);
            }
            // The base handler always runs, even for a suppressed key, so that routing continues
            // with the updated Handled flag.
            Dispatcher.Invoke(() => base.OnPreviewKeyDown(e));
        }

        public async Task<string> GetActiveElementTagNameAsync()
        {
            return await Dispatcher.Invoke(async () =>
            {
                if(Source == null)
                {
                    throw new WebView2SourceNotInitializedException();
                }

                // The tag name is returned as a JSON-encoded string, still wrapped in quotes, for
                // example "\"INPUT\"".
                return await ExecuteScriptAsync(GetDocumentActiveTagNameJs).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Frees all the unmanaged resources
        /// </summary>
        /// <param name="disposing">true to free unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // dispose managed resources
                try
                {
                    // Both handlers are attached only after a successful initialization, so a core
                    // that never finished initializing has nothing to detach.
                    if (CoreWebView2 != null)
                    {
                        CoreWebView2.WebResourceRequested -= HandleWebResourceRequested;
                        CoreWebView2.ProcessFailed -= HandleWebProcessFailed;
                    }
                }
                catch (ObjectDisposedException)
                {
                    // it is possible to have been disposed already - ignore.
                }
            }
           
            //Calling the base class Dispose function at last to dispose self
            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        private void HandleCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                // A failed initialization leaves default settings and no request filter, and the
                // only trace is this log entry.
                Logger.LogException(e.InitializationException, "Login web view initialization failed.");
                return;
            }

            Logger.WriteVerbose("Login web view initialization completed successfully.");
            // Properties are copied only at this moment. Changing the context-menu or dev-tools
            // property later has no effect on an initialized view.
            CoreWebView2.Settings.AreDefaultContextMenusEnabled = IsWebBrowserContextMenuEnabled;
            CoreWebView2.Settings.AreDevToolsEnabled = AllowDevTools;
            CoreWebView2.Settings.IsStatusBarEnabled = false;
            CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
            // The "*" filter with All contexts routes every request through
            // HandleWebResourceRequested, even when the header is turned off.
            CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            CoreWebView2.WebResourceRequested += HandleWebResourceRequested;
            CoreWebView2.ProcessFailed += HandleWebProcessFailed;
        }

        private void HandleWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (!EnableCustomHttpHeader)
            {
                return;
            }

            // The scheme check also matches https, because it tests a prefix against "http".
            var requestedUri = new Uri(e.Request.Uri);
            if (!requestedUri.Scheme.StartsWith (Uri.UriSchemeHttp, InvariantCultureIgnoreCase))
            {
                return;
            }

            e.Request.Headers.SetHeader("X-Custom-App-Name", ProductInfo.ProductNameShort);
        }

        private static RegistryView GetRegistryView(RegistryHive hive)
        {
            // A 32-bit process on 64-bit Windows would otherwise be redirected to the 32-bit
            // machine view. User-hive reads are not redirected, so they use the default view.
            return hive == RegistryHive.LocalMachine && Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Default;
        }

        /// <summary>
        /// Determines if the pressed key should be handled by the WebBrowser input.
        /// This is for when WebBrowserShorcutsEnabled is false, and we want to suppress all but a few shortcuts.
        /// </summary>
        /// <param name="key">Key associated with the pressed key down event</param>
        /// <returns>True if the key should not be handled by the WebBrowser input.</returns>
        private static bool ShouldIgnoreKeyPressed(Key key)
        {
            bool isControlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool isAltDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
            bool isWinDown = Keyboard.IsKeyDown(Key.LWin) || Keyboard.IsKeyDown(Key.RWin);
            bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            // If Up or Down is held, the Ctrl+P and Ctrl+S suppression is skipped, and so is any
            // Ctrl combination with Shift held.
            bool isNavigationKey = Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Down);
            bool isFKey = key >= Key.F1 && key <= Key.F24;
            // Any Alt or Win chord and every function key from F1 to F24 is swallowed, whatever
            // other keys are down.
            bool shouldIgnore = isAltDown || isWinDown || isFKey;

            if (!shouldIgnore && !isNavigationKey && !isShiftDown && isControlDown)
            {
                // shortcuts like print with ctrl + p, save with ctrl + s need to be suppressed
                shouldIgnore = key == Key.P || key == Key.S;
            }

            return shouldIgnore;
        }

        private void HandleWebProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // A null argument is ignored and no failure is logged.
            if (e == null)
            {
                return;
            }

            Logger.WriteError($"\r\nWebView2 process failed.\r\nExit code: {e.ExitCode}\r\nReason: {e.Reason}\r\nProcessFailedKind: {e.ProcessFailedKind}\r\nProcessDescription: {e.ProcessDescription}\r\n");
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Indicates whether e should enable CustomHttpHeader.
        /// </summary>
        private static bool? enableCustomHttpHeader;

        #endregion
    }
}
