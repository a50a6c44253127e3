/*
 * View model for a WPF window that lists the connections a login provider supports and lets the
 * user create, edit, delete and save them, showing the property metadata of the selected or edited
 * connection. Construction loads all connections from the connection info client. Supported ones
 * go into a name-sorted, live-sorting collection view whose current item is CurrentConnection and
 * drives the metadata shown. Names of unsupported ones are kept only for duplicate-name checks.
 * EditCurrentConnection or SetUpNewConnection enter editing and set workingConnectionInfo;
 * SaveCurrentConnection or CancelEditing leave it through EndEdit, and CancelOrClose switches
 * between cancelling and closing according to that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using System.Windows.Data;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    public class ManageConnectionsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Throws on null arguments, then chooses the starting selection: the provider's own
        /// connection, otherwise the client's current one. If the provider's own connection cannot
        /// log in, it opens straight into editing. With no supported connections a new connection
        /// is set up; with connections but nothing to select, the first is made current.
        /// </summary>
        public ManageConnectionsViewModel(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
        {
            if (loginProvider == null)
            {
                throw new ArgumentNullException(nameof(loginProvider));
            }

            if (connectionInfoClient == null)
            {
                throw new ArgumentNullException(nameof(connectionInfoClient));
            }

            this.loginProvider = loginProvider;
            this.connectionInfoClient = connectionInfoClient;

            Title = loginProvider.LoginDisplay.ManageConnectionsTitle ?? Strings.DefaultManageConnectionsTitle;
            NewButtonText = loginProvider.LoginDisplay.NewConnectionButtonText ?? Strings.DefaultNewConnectionButtonText;

            PopulateConnections();
            // Registers a lock object so WPF can reach the collection safely when it is changed
            // off the UI thread.
            BindingOperations.EnableCollectionSynchronization(connections, new object());

            var connectionToSelect = this.loginProvider.ConnectionInfo ?? this.connectionInfoClient.GetConnection();
            if (connectionToSelect != null && !IsEmpty)
            {
                // FirstOrDefault yields null when the id is not among the supported connections,
                // leaving the view with no current item.
                CurrentConnection = connections.FirstOrDefault(c => c.Id == connectionToSelect.Id);
                if (this.loginProvider.ConnectionInfo?.Id == connectionToSelect.Id
                    && !this.loginProvider.CanLogIn)
                {
                    EditCurrentConnection();
                }
            }
            else if (IsEmpty)
            {
                SetUpNewConnection();
            }
            else
            {
                ConnectionCollectionView.MoveCurrentToFirst();
            }

            // Selection changes and SetUpNewConnection already fill the metadata; this covers the
            // case where neither ran, e.g. the first item was already current.
            if (ConnectionPropertyMetadata == null)
            {
                UpdatePropertyMetadata(CurrentConnection);
            }
        }

        public bool CanEditOrDelete => !IsEmpty && CurrentConnection != null;

        public ObservableCollection<ConnectionPropertyMetadata> ConnectionPropertyMetadata
        {
            get
            {
                return connectionPropertyMetadata;
            }
            private set
            {
                connectionPropertyMetadata = value;
                OnPropertyChanged(nameof(ConnectionPropertyMetadata));
            }
        }

        public ICollectionView ConnectionCollectionView { get; private set; }

        public ConnectionInfo CurrentConnection
        {
            get
            {
                // CurrentItem is null when the view's position is before the first or after the
                // last item, so callers must handle a null connection.
                return ConnectionCollectionView.CurrentItem as ConnectionInfo;
            }
            set
            {
                ConnectionCollectionView.MoveCurrentTo(value);
            }
        }

        public bool IsEditing
        {
            get
            {
                return isEditing;
            }

            private set
            {
                if (value != isEditing)
                {
                    isEditing = value;
                    OnPropertyChanged(nameof(IsEditing));
                }
            }
        }

        public bool IsValidating
        {
            get
            {
                return isValidating;
            }

            private set
            {
                if (value != isValidating)
                {
                    isValidating = value;
                    OnPropertyChanged(nameof(IsValidating));
                }
            }
        }

        public bool IsNewConnection
        {
            get
            {
                return isNewConnection;
            }

            private set
            {
                if (value != isNewConnection)
                {
                    isNewConnection = value;
                    OnPropertyChanged(nameof(IsNewConnection));
                }
            }
        }

        public string NewButtonText { get; }

        public string Title { get; }

        public event EventHandler<WindowClosingEventArgs> Close;

        public event EventHandler<ConfirmationEventArgs> ConfirmationMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand CancelEdits
        {
            get
            {
                if (cancelEdits == null)
                {
                    // Created on first access and cached, as are the other commands except
                    // CloseCommand.
                    cancelEdits = new ActionCommand(_ => CancelEditing());
                }

                return cancelEdits;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new ActionCommand(_ =>
                {
                    // Looks for any required value field left empty in the currently displayed
                    // metadata.
                    var invalidRequiredField = ConnectionPropertyMetadata.OfType<IValueConnectionPropertyMetadata>().Any(p => p.IsRequired && String.IsNullOrEmpty(p.StringValue));
                    // Refuses to close when there are no supported connections, or when the only
                    // one is the provider's own connection and a required field is empty. For
                    // example, one connection with the provider's id and a blank required field
                    // gives WindowClosingEventArgs.False.
                    var canCloseWindow = (connections.Count == 0 || (connections.Count == 1 && connections[0].Id == loginProvider.ConnectionInfo?.Id && invalidRequiredField)) ?
                        WindowClosingEventArgs.False : WindowClosingEventArgs.True;
                    Close?.Invoke(this, canCloseWindow);
                });
            }
        }

        public ICommand CancelOrClose
        {
            get
            {
                // Re-read by bindings because StartEdit and EndEdit raise a change for
                // CancelOrClose.
                if (!IsEditing)
                {
                    return CloseCommand;
                }
                else
                {
                    return CancelEdits;
                }
            }
        }

        public ICommand CreateConnection
        {
            get
            {
                if (createConnection == null)
                {
                    createConnection = new ActionCommand(_ => SetUpNewConnection());
                }

                return createConnection;
            }
        }

        public ICommand DeleteConnection
        {
            get
            {
                if (deleteConnection == null)
                {
                    deleteConnection = new ActionCommand(_ =>
                        {
                            // The message is built from the selected connection's name, so a
                            // connection must be selected when this runs.
                            var confirmationArgs = new ConfirmationEventArgs(String.Format(
                                                                                Strings.DeleteConfirmationMessage,
                                                                                (CurrentConnection as ConnectionInfo).Name),
                                                                                true);
                            ConfirmationMessage?.Invoke(this, confirmationArgs);
                            // Deletion only proceeds if a ConfirmationMessage handler left
                            // Confirmed set to true.
                            if (confirmationArgs.Confirmed)
                            {
                                DeleteCurrentConnection();
                            }
                        });
                }

                return deleteConnection;
            }
        }

        public ICommand EditConnection
        {
            get
            {
                if (editConnection == null)
                {
                    editConnection = new ActionCommand(_ => EditCurrentConnection());
                }

                return editConnection;
            }
        }

        public TextConnectionPropertyMetadata NameProperty
        {
            get
            {
                if (namePropertyMetadata == null)
                {
                    // Built lazily as a required field of at most 255 characters;
                    // SetUpNewConnection sets it to null so the next access builds a fresh
                    // instance.
                    namePropertyMetadata = new TextConnectionPropertyMetadata(null, "connectionname") { IsRequired = true, MaxLength = 255 };
                    namePropertyMetadata.ValidatePropertyValue += (sender, e) =>
                        {
                            // See if any connections match the name.
                            if (connections.Any(c => c.Name.Equals(e.Value, StringComparison.OrdinalIgnoreCase) && c.Id != workingConnectionInfo.Id) ||
                                otherProvidersConnectionNames.Contains(e.Value))
                            {
                                e.AddError(Strings.NameAlreadyInUse);
                            }
                        };
                }
                return namePropertyMetadata;
            }

            private set
            {
                namePropertyMetadata = value;
                OnPropertyChanged(nameof(NameProperty));
            }
        }

        public ICommand SaveConnection
        {
            get
            {
                if (saveConnection == null)
                {
                    saveConnection = new ActionCommand(_ => SaveCurrentConnection());
                }

                return saveConnection;
            }
        }

        /// <summary>
        /// Returns false outside editing. Otherwise it fetches the stored values for the working
        /// connection again and compares them in order with the displayed ones by key and string
        /// value. It also compares the name ordinally, so renaming "Sales" to "sales" counts as a
        /// change.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if (!IsEditing)
            {
                return false;
            }

            IEnumerable<IValueConnectionPropertyMetadata> original = loginProvider.GetConnectionPropertyMetadata(workingConnectionInfo).OfType<IValueConnectionPropertyMetadata>();
            IEnumerable<IValueConnectionPropertyMetadata> current = ConnectionPropertyMetadata.OfType<IValueConnectionPropertyMetadata>();
            return !original.SequenceEqual(current, propertyValueComparer)
                || !String.Equals(NameProperty.Value, workingConnectionInfo.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// The setter skips equal values; otherwise it writes into NameProperty's value and
        /// notifies NameProperty, not ConnectionName. Reading it creates NameProperty if needed.
        /// </summary>
        private string ConnectionName
        {
            get
            {
                return NameProperty.Value;
            }

            set
            {
                if (value == NameProperty.Value)
                {
                    return;
                }

                NameProperty.Value = value;

                OnPropertyChanged(nameof(NameProperty));
            }
        }

        /// <summary>
        /// False rather than true while the view has not yet been built.
        /// </summary>
        private bool IsEmpty => ConnectionCollectionView?.IsEmpty ?? false;

        /// <summary>
        /// Ending the edit first clears the working connection, then the metadata is reloaded for
        /// the selection, discarding the displayed edits.
        /// </summary>
        private void CancelEditing()
        {
            EndEdit();
            UpdatePropertyMetadata(CurrentConnection);
        }

        /// <summary>
        /// Selection moves off the item before it is removed, so the view does not lose its
        /// position. The last item moves to the previous one, any other to the next. With three
        /// items, deleting position 2 selects 1 and deleting 0 selects 1. The connection is removed
        /// from the client first, then from the local list.
        /// </summary>
        private void DeleteCurrentConnection()
        {
            var deletedConnection = CurrentConnection;

            if (ConnectionCollectionView.CurrentPosition == connections.Count - 1)
            {
                ConnectionCollectionView.MoveCurrentToPrevious();
            }
            else
            {
                ConnectionCollectionView.MoveCurrentToNext();
            }

            connectionInfoClient.RemoveConnection(deletedConnection);
            connections.Remove(deletedConnection);

	        // Once no connections remain, the current item is cleared explicitly so
	        // CurrentConnection is null.
	        if (IsEmpty)
	        {
		        CurrentConnection = null;
	        }
        }


        /// <summary>
        /// Edits the selected connection object itself, copying its name into the name field;
        /// values reach it only on save.
        /// </summary>
        private void EditCurrentConnection()
        {
            StartEdit();
            workingConnectionInfo = CurrentConnection;
            ConnectionName = workingConnectionInfo.Name;
        }

        /// <summary>
        /// Called by both save and cancel; it leaves no working connection and an empty name field,
        /// and notifies CancelOrClose so the button switches back to closing.
        /// </summary>
        private void EndEdit()
        {
            IsEditing = false;

            ConnectionName = null;
            workingConnectionInfo = null;
            IsNewConnection = false;

            OnPropertyChanged(nameof(CancelOrClose));
        }

        private void PopulateConnections()
        {
            // Connections are pre-sorted by name; the view also sorts live by Name, so renaming on
            // save re-sorts the list.
            var infos = connectionInfoClient.GetConnections().OrderBy(c => c.Name);
            connections = new ObservableCollection<ConnectionInfo>();
            otherProvidersConnectionNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var info in infos)
            {
                if (loginProvider.IsConnectionSupported(info))
                {
                    connections.Add(info);
                }
                else
                {
                    otherProvidersConnectionNames.Add(info.Name);
                }
            }

            ConnectionCollectionView = new ListCollectionView(connections);
            ConnectionCollectionView.SortDescriptions.Add(new SortDescription(nameof(ConnectionInfo.Name), ListSortDirection.Ascending));
            ((ListCollectionView)ConnectionCollectionView).IsLiveSorting = true;
            ConnectionCollectionView.CurrentChanged += ConnectionViewCurrentChanged;
        }

        /// <summary>
        /// Each selection change reloads the metadata for the new item and refreshes whether
        /// editing and deleting are possible.
        /// </summary>
        private void ConnectionViewCurrentChanged(object sender, EventArgs e)
        {
            UpdatePropertyMetadata(CurrentConnection);
            OnPropertyChanged(nameof(CanEditOrDelete));
        }

        private void SaveCurrentConnection()
        {
            // Failed validation leaves the window in editing mode with the errors shown.
            if (!Validate())
            {
                return;
            }

            // Values, name and provider id are copied onto the working connection before it is
            // persisted; new connections are persisted the same way.
            workingConnectionInfo.ApplyPropertyValues(ConnectionPropertyMetadata);
            workingConnectionInfo.Name = ConnectionName;
            workingConnectionInfo.LoginProviderId = loginProvider.Id;

            connectionInfoClient.UpdateConnection(workingConnectionInfo);

            if (IsNewConnection)
            {
                // A new connection joins the list only after it has been saved, so cancelling a
                // new one leaves the list untouched.
                connections.Add(workingConnectionInfo);
            }

            // Reselects by id; this must run before EndEdit, which nulls workingConnectionInfo.
            CurrentConnection = connections.FirstOrDefault(c => c.Id == workingConnectionInfo.Id);

            EndEdit();
        }

        /// <summary>
        /// Setting NameProperty to null discards the previous name field, so a new, empty one is
        /// built on next access. The new connection comes from the client and its metadata is
        /// displayed at once.
        /// </summary>
        private void SetUpNewConnection()
        {
            IsNewConnection = true;

            NameProperty = null;
            StartEdit();

            workingConnectionInfo = connectionInfoClient.CreateNewConnection();
            UpdatePropertyMetadata(workingConnectionInfo);
        }

        private void StartEdit()
        {
            IsEditing = true;
            OnPropertyChanged(nameof(CancelOrClose));
        }

        private void UpdatePropertyMetadata(ConnectionInfo connectionInfo)
        {
            // Fields are shown in DisplayOrder; a null result from the provider gives an empty
            // collection.
            var metadata = loginProvider.GetConnectionPropertyMetadata(connectionInfo)?.OrderBy(p => p.DisplayOrder);
            ConnectionPropertyMetadata = new ObservableCollection<ConnectionPropertyMetadata>(metadata ?? Enumerable.Empty<ConnectionPropertyMetadata>());
            OnPropertyChanged(nameof(ConnectionPropertyMetadata));
        }

        /// <summary>
        /// The suppression acts as a reentrancy guard: a call made while validation is running
        /// returns false at once. Each check is awaited synchronously.
        /// </summary>
        private bool Validate()
        {
            bool hasError = false;

            if (validationSuppression.IsSuppressed)
            {
                return false;
            }

            try
            {
                validationSuppression.Suppress();
                IsValidating = true;

                namePropertyMetadata.CheckForErrors().Wait();
                hasError = namePropertyMetadata.HasErrors;

                foreach (var value in ConnectionPropertyMetadata.OfType<IValueConnectionPropertyMetadata>())
                {
                    value.CheckForErrors().Wait();
                    // Value fields fail only on errors that are not all warnings, while any error
                    // on the name fails validation.
                    hasError = hasError || (value.HasErrors && !value.HasOnlyWarnings);
                }
            }
            finally
            {
                validationSuppression.Resume();
                // Resets IsValidating to whether suppression is still active after resuming,
                // rather than simply to false.
                IsValidating = validationSuppression.IsSuppressed;
            }

            return !hasError;
        }

        /// <summary>
        /// Calls with a null or empty property name raise no event.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (String.IsNullOrEmpty(propertyName))
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Two values are equal when both their PropertyKey and StringValue match;
        /// HasUnsavedChanges uses this comparison.
        /// </summary>
        private static readonly IEqualityComparer<IValueConnectionPropertyMetadata> propertyValueComparer
            = new GenericEqualityComparer<IValueConnectionPropertyMetadata>(pm => pm.PropertyKey, pm => pm.StringValue);

        private readonly IConnectionInfoClient connectionInfoClient;

        private readonly LoginProvider loginProvider;

        private readonly Suppression validationSuppression = new Suppression();

        private bool isEditing;

        private bool isValidating;

        /// <summary>
        /// The connection being edited or created; null whenever the window is not editing.
        /// </summary>
        private ConnectionInfo workingConnectionInfo;

        private ObservableCollection<ConnectionPropertyMetadata> connectionPropertyMetadata;

        private ObservableCollection<ConnectionInfo> connections;

        private TextConnectionPropertyMetadata namePropertyMetadata;

        private bool isNewConnection;

        /// <summary>
        /// Names of connections the provider does not support; they are not listed but cannot be
        /// reused as names.
        /// </summary>
        private HashSet<string> otherProvidersConnectionNames;

        private ICommand createConnection;

        private ICommand cancelEdits;

        private ICommand deleteConnection;

        private ICommand editConnection;

        private ICommand saveConnection;
    }
}
