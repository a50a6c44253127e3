/*
 * Extends the progress view model so that each keyed status updates one detail line in a list
 * sorted by Index; all other statuses go to the base class. itemsByKey finds the line for a key,
 * and items is the list the window binds to through Details. Both are changed under itemsLock,
 * which is also registered with WPF collection synchronization, so that binding reads and reports
 * arriving from worker threads take the same lock.
 */
namespace ElvaVio.OfficeConnect.Windows.Wpf.ViewModels
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Data;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Clients.Interfaces;

    /// <summary>
    /// Progress with one detail line per key: each keyed status updates the line of its key,
    /// whose title and position come from the status info provider.
    /// </summary>
    public class DetailedProgressStatusViewModel<T> : ProgressStatusViewModel
    {
        private readonly IKeyedDetailedProgressStatusInfoProvider statusInfoProvider;
        /// <summary>
        /// The bound list, kept sorted by Index.
        /// </summary>
        private readonly ObservableCollection<DetailedProgressItem> items = new ObservableCollection<DetailedProgressItem>();
        /// <summary>
        /// Finds the line for a key without searching the list.
        /// </summary>
        private readonly Dictionary<T, DetailedProgressItem> itemsByKey = new Dictionary<T, DetailedProgressItem>();
        /// <summary>
        /// Guards both collections and is shared with WPF's collection synchronization.
        /// </summary>
        private readonly object itemsLock = new object();

        public DetailedProgressStatusViewModel(string title, IKeyedDetailedProgressStatusInfoProvider statusInfoProvider, CancellationTokenSource cancellationTokenSource)
            : base(title, cancellationTokenSource)
        {
            this.statusInfoProvider = Throw.IfNull(statusInfoProvider, nameof(statusInfoProvider));
            // Reports arrive on worker threads while the window shows the list.
            BindingOperations.EnableCollectionSynchronization(this.items, this.itemsLock);
        }

        /// <summary>
        /// The same collection instance that Report changes.
        /// </summary>
        public override IEnumerable Details => this.items;

        public override void Report(ProgressStatus value)
        {
            // Keyed statuses do not reach the base class, so they do not change Status or
            // ProgressPercentage.
            if (!(value is KeyedDetailedProgressStatus<T> keyedStatus))
            {
                base.Report(value);
                return;
            }

            lock (this.itemsLock)
            {
                var isNew = !this.itemsByKey.TryGetValue(keyedStatus.Key, out var item);
                if (isNew)
                {
                    item = new DetailedProgressItem();
                    this.itemsByKey.Add(keyedStatus.Key, item);
                }

                // Title and index are read once per key, unless the provider asks to read them on
                // every update, in which case the line may move.
                if (isNew || this.statusInfoProvider.ReadOnEveryUpdate)
                {
                    item.Title = this.statusInfoProvider.GetTitle(keyedStatus);
                    item.Index = this.statusInfoProvider.GetIndex(keyedStatus);
                    // The item is removed first so that it does not count itself when its position
                    // is found. For a new item the removal finds nothing.
                    this.items.Remove(item);
                    // The item goes after every leading item whose index is less than or equal to
                    // its own, so equal indexes keep their order of arrival. For example, with
                    // indexes [1,3,3,5], a new 3 counts 1, 3, 3 and is inserted at position 3,
                    // before the 5. TakeWhile stops at the first larger index, so this depends on
                    // the list being kept sorted.
                    var position = this.items.TakeWhile(i => i.Index <= item.Index).Count();
                    this.items.Insert(position, item);
                }

                // Message and category change on every report, whether or not the line moved.
                item.Message = keyedStatus.Message;
                item.Category = keyedStatus.Category;
            }
        }

        /// <summary>
        /// One detail line of the progress window.
        /// </summary>
        public class DetailedProgressItem : INotifyPropertyChanged
        {
            private string title;
            private string message;
            private ProgressStatusCategory category;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Has no change notification; it serves only for ordering.
            /// </summary>
            public int Index { get; set; }

            public string Title
            {
                get => this.title;
                set { this.title = value; this.OnPropertyChanged(); }
            }

            public string Message
            {
                get => this.message;
                set { this.message = value; this.OnPropertyChanged(); }
            }

            public ProgressStatusCategory Category
            {
                get => this.category;
                // IsCompleted is derived from the category, so both changes are announced.
                set { this.category = value; this.OnPropertyChanged(); this.OnPropertyChanged(nameof(IsCompleted)); }
            }

            public bool IsCompleted => this.category == ProgressStatusCategory.Completed;

            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
