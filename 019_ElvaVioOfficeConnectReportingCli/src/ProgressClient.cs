using System;
using System.Collections.Generic;
using System.Windows.Threading;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows.Wpf.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf.Windows;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using IProgressClient = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IProgressClient;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Client for reporting progress to the user.
    /// </summary>
    public class ProgressClient : IProgressClient
    {
        /// <summary>
        /// One window per client, built by each public constructor after the view model it
        /// displays.
        /// </summary>
        private readonly ProgressStatusWindow progressFormWithCancel;
        private readonly ProgressStatusViewModel progressViewModel;
        private readonly bool showAsModalDialog;
        private readonly IWindowInfoProvider parentWindowInfoProvider;

        /// <summary>
        /// shown makes the window open on the first report only; closed makes Report ignore any
        /// input after Finish.
        /// </summary>
        private bool shown;
        private bool closed;

        /// <summary>
        /// Gets the status of the progress client.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status => this.progressViewModel.Status;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressClient" /> class with a displayed cancel button.
        /// Cancel needs to be set to true to display the cancel button.
        /// </summary>
        /// <param name="showAsModalDialog">Whether to show the client as a modal dialog or not.</param>
        /// <param name="parentWindowInfoProvider">The window that will be the parent of this new progress status window.</param>
        /// <param name="title">The title.</param>
        /// <param name="cancellationTokenSource">The cancellation token source.</param>
        /// <exception cref="ArgumentNullException"><paramref name="parentWindowInfoProvider"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="cancellationTokenSource"/> is <see langword="null"/>.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "MVVM paradigm")]
        public ProgressClient(
                bool showAsModalDialog,
                IWindowInfoProvider parentWindowInfoProvider,
                string title,
                CancellationTokenSource cancellationTokenSource)
            : this(showAsModalDialog, parentWindowInfoProvider)
        {
            // The shared private constructor has already checked the parent window provider before
            // this check runs.
            if (cancellationTokenSource == null)
            {
                throw new ArgumentNullException(nameof(cancellationTokenSource));
            }

            this.progressViewModel = new ProgressStatusViewModel(
                    title,
                    cancellationTokenSource);

            this.progressFormWithCancel = new ProgressStatusWindow(this.progressViewModel);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressClient" /> class.
        /// </summary>
        /// <param name="showAsModalDialog">Whether to show the client as a modal dialog or not.</param>
        /// <param name="parentWindowInfoProvider">The window that will be the parent of this new progress status window.</param>
        /// <param name="title">The title.</param>
        /// <exception cref="ArgumentNullException"><paramref name="parentWindowInfoProvider"/> is <see langword="null"/>.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "MVVM paradigm")]
        public ProgressClient(
                bool showAsModalDialog,
                IWindowInfoProvider parentWindowInfoProvider,
                string title)
            : this(showAsModalDialog, parentWindowInfoProvider)
        {
            this.progressViewModel = new ProgressStatusViewModel(
                    title);

            this.progressFormWithCancel = new ProgressStatusWindow(this.progressViewModel);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressClient" /> class with a customizable cancellation
        /// token source and detailed progress status provider.
        /// </summary>
        /// <param name="showAsModalDialog">Whether to show the client as a modal dialog or not.</param>
        /// <param name="parentWindowInfoProvider">The window that will be the parent of this new progress status window.</param>
        /// <param name="statusInfoProvider">The status info provider.</param>
        /// <param name="title">The title.</param>
        /// <param name="cancellationTokenSource">The cancellation token source.</param>
        /// <exception cref="ArgumentNullException"><paramref name="parentWindowInfoProvider"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="statusInfoProvider"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="cancellationTokenSource"/> is <see langword="null"/>.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "MVVM paradigm")]
        public ProgressClient(
            bool showAsModalDialog,
            IWindowInfoProvider parentWindowInfoProvider,
            IKeyedDetailedProgressStatusInfoProvider statusInfoProvider,
            string title,
            CancellationTokenSource cancellationTokenSource)
            : this(showAsModalDialog, parentWindowInfoProvider)
        {
            if (statusInfoProvider == null)
            {
                throw new ArgumentNullException(nameof(statusInfoProvider));
            }

            if (cancellationTokenSource == null)
            {
                throw new ArgumentNullException(nameof(cancellationTokenSource));
            }
            // Keyed by Guid, so the status provider's keys are expected to be Guid values.
            this.progressViewModel = new DetailedProgressStatusViewModel<Guid>(
                    title,
                    statusInfoProvider,
                    cancellationTokenSource);

            this.progressFormWithCancel = new ProgressStatusWindow(this.progressViewModel);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressClient" /> class.
        /// </summary>
        /// <param name="showAsModalDialog">Whether to show the client as a modal dialog or not.</param>
        /// <param name="parentWindowInfoProvider">The window that will be the parent of this new progress status window.</param>
        /// <exception cref="ArgumentNullException"><paramref name="parentWindowInfoProvider"/> is <see langword="null"/>.</exception>
        private ProgressClient(
            bool showAsModalDialog,
            IWindowInfoProvider parentWindowInfoProvider)
        {
            this.showAsModalDialog = showAsModalDialog;
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
        }

        /// <summary>
        /// Call to close the progress status window once all current progress has been shown.
        /// </summary>
        public void Finish()
        {
            // Closes through the view model; the window is never closed directly by this class.
            this.progressViewModel.Close();
            this.closed = true;
        }

        /// <summary>
        /// Adds an event to the queue of pending events.
        /// </summary>
        /// <param name="value">The value of the info.</param>
        public void Report(ProgressStatus value)
        {
            this.Report(new[] { value });
        }

        /// <summary>
        /// Adds an event to the queue of pending events.
        /// </summary>
        /// <param name="values">The values of the info.</param>
        public void Report(IEnumerable<ProgressStatus> values)
        {
            // Reports after Finish and null collections are dropped, so a late report cannot
            // reopen a closed window.
            if (this.closed || values == null)
            {
                return;
            }

            // Values are handed to the view model before the window is first shown, so it opens
            // already showing the first status.
            foreach (var progressStatus in values)
            {
                this.progressViewModel.Report(progressStatus);
            }

            // Only show this the first time we report progress.
            if (this.shown)
            {
                return;
            }

            this.progressFormWithCancel.HideIcon();
            this.progressFormWithCancel.HideMinimizeAndMaximizeButtons();
            // In modal mode ShowDialog blocks this call until the window closes, so shown is set
            // first and reports that its message loop dispatches meanwhile only reach the view model.
            this.shown = true;
            if (this.showAsModalDialog)
            {
                this.progressFormWithCancel.ShowDialog(this.parentWindowInfoProvider.WindowHandle);
            }
            else
            {
                this.progressFormWithCancel.Show(this.parentWindowInfoProvider.WindowHandle);
            }
        }

        /// <summary>
        /// Waits for the progress client to be ready to use.
        /// </summary>
        public async Task WaitForReady()
        {
            // Queueing an empty action at Background priority finishes only after the window's
            // dispatcher has processed higher-priority work such as layout and rendering.
            await this.progressFormWithCancel.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Background);
        }
    }
}
