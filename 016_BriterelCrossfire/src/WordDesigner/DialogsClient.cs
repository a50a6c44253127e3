using System;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Forms.Integration;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Windows.Media;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Manages controlling dialogs shown by the Word AddIn.
    /// </summary>
    internal sealed class DialogsClient
    {
        /// <summary>
        /// Gets or sets the tagging paragraph view model. Null indicates not showing.
        /// </summary>
        /// <value>
        /// The tagging paragraph.
        /// </value>
        public DetailTaggingParagraphsViewModel TaggingParagraph { get; set; }

        /// <summary>
        /// Gets the link manager window.
        /// </summary>
        /// <value>
        /// The link manager.
        /// </value>
        public ManageLinksWindow LinkManager { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is showing tagging paragraph.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is showing tagging paragraph; otherwise, <c>false</c>.
        /// </value>
        public bool IsShowingTaggingParagraph => this.TaggingParagraph != null;

        /// <summary>
        /// Gets a value indicating whether this instance is showing link manager.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is showing link manager; otherwise, <c>false</c>.
        /// </value>
        public bool IsShowingLinkManager => this.LinkManager != null;

        /// <summary>
        /// Closes the tagging paragraph.
        /// </summary>
        /// <returns></returns>
        public bool CloseTaggingParagraph()
        {
            // Returns true only when a tagging paragraph was open, so callers can tell whether
            // anything was closed.
            if (this.TaggingParagraph != null)
            {
                this.TaggingParagraph = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes the link manager.
        /// </summary>
        public void CloseLinkManager()
        {
            if (this.LinkManager != null)
            {
                // The window is closed before the reference is cleared, so IsShowingLinkManager
                // turns false only after Close returns.
                this.LinkManager.Close();
                this.LinkManager = null;
            }
        }

        /// <summary>
        /// Shows the link manager.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="linkManagerModel">The link manager model.</param>
        /// <param name="linkedFolioDisplayInfo">The linked folio display info.</param>
        /// <param name="path">The path.</param>
        /// <exception cref="ArgumentNullException">parentWindow</exception>
        /// <exception cref="System.ArgumentException">Invalid enumeration, expected {0} enumeration
        /// or
        /// path</exception>
        public void ShowLinkManager(
            IWin32Window parentWindow,
            LinkManagerModel linkManagerModel,
            IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo,
            string path,
            string message,
            System.Drawing.Color messageColor)
        {
            if (parentWindow == null)
            {
                throw new ArgumentNullException(nameof(parentWindow));
            }

            // Parsing ignores case, so "ctrl_alt" and "Ctrl_Alt" map to the same value; any name
            // outside CrossfireLinkingPath is rejected before any window state changes.
            if (!Enum.TryParse(path, true, out CrossfireLinkingPath pathEnum))
            {
                throw new ArgumentException($"Invalid enumeration, expected {typeof(CrossfireLinkingPath)} enumeration", nameof(path));
            }

            // Only one link manager exists per client, so an open one is closed and cleared before
            // a new one replaces it.
            if (this.LinkManager != null)
            {
                this.CloseLinkManager();
            }

            // The cursor provider captures the dispatcher of the calling thread, so this method
            // must run on the UI thread that owns the window.
            var viewModel = new ManageLinksViewModel(
                linkManagerModel,
                pathEnum,
                new DialogClient(parentWindow),
                new CursorProvider(Dispatcher.CurrentDispatcher));

            this.LinkManager = new ManageLinksWindow(viewModel, Jalvono.MAX.Crossfire.Data.DocumentData.MyDesignTemplate.GetActiveSheetName());
            // Lets keyboard input reach the WPF window while it is shown modelessly over the Win32
            // parent.
            ElementHost.EnableModelessKeyboardInterop(this.LinkManager);

            viewModel.AddLinkedFolioDisplayInfos(linkedFolioDisplayInfo);
            viewModel.StatusMessage = message;
            // Copies the Windows Forms colour channel by channel, alpha included, into a WPF
            // brush; for example ARGB 255,200,0,0 stays opaque red.
            viewModel.StatusMessageColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(messageColor.A, messageColor.R, messageColor.G, messageColor.B));

            this.LinkManager.Show(parentWindow.Handle, true);
        }
    }
}
