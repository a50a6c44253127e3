namespace ElvaVio.OfficeConnect.Windows.Wpf.ViewModels
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Input;
    using ElvaVio.Common;

    /// <summary>
    /// Progress of a running operation as the progress window shows it. Reports may come from
    /// any thread. With a cancellation token source, the user can cancel the operation.
    /// </summary>
    public class ProgressStatusViewModel : INotifyPropertyChanged
    {
        private readonly CancellationTokenSource cancellationTokenSource;
        private string status;
        private int progressPercentage;
        private bool isClosed;

        public ProgressStatusViewModel(string title)
        {
            this.Title = title;
            this.CancelCommand = new ActionCommand(_ => this.Cancel());
        }

        public ProgressStatusViewModel(string title, CancellationTokenSource cancellationTokenSource)
            : this(title)
        {
            this.cancellationTokenSource = cancellationTokenSource ?? throw new ArgumentNullException(nameof(cancellationTokenSource));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised once, when the operation has finished and the window should close.
        /// </summary>
        public event EventHandler Closed;

        public string Title { get; }

        public string Status
        {
            get => this.status;
            private set
            {
                this.status = value;
                this.OnPropertyChanged();
            }
        }

        public int ProgressPercentage
        {
            get => this.progressPercentage;
            private set
            {
                this.progressPercentage = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        /// <summary>
        /// True while no percentage has been reported.
        /// </summary>
        public bool IsIndeterminate => this.progressPercentage <= 0;

        public bool CanCancel => this.cancellationTokenSource != null;

        public bool IsCancellationRequested => this.cancellationTokenSource?.IsCancellationRequested == true;

        public ICommand CancelCommand { get; }

        /// <summary>
        /// The detail lines shown under the status, or null when there are none.
        /// </summary>
        public virtual IEnumerable Details => null;

        public bool IsClosed => this.isClosed;

        public virtual void Report(ProgressStatus value)
        {
            if (value == null)
            {
                return;
            }

            this.Status = value.Message;
            if (value.ProgressPercentage > 0)
            {
                this.ProgressPercentage = value.ProgressPercentage;
            }
        }

        public void Cancel()
        {
            if (this.cancellationTokenSource != null && !this.cancellationTokenSource.IsCancellationRequested)
            {
                this.cancellationTokenSource.Cancel();
                this.OnPropertyChanged(nameof(IsCancellationRequested));
            }
        }

        public void Close()
        {
            if (this.isClosed)
            {
                return;
            }

            this.isClosed = true;
            this.Closed?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
