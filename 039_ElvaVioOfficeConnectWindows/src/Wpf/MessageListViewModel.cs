/*
 * View model for a list of document messages with per-type counts and toggles for showing errors,
 * warnings and information. AddMessages appends messages and keeps the three counters in step, and
 * ClearMessages resets both together; LoadMessages combines them to replace the list. Changing a
 * Show flag raises PropertyChanged and also SettingsChanged with the message type and new value.
 * SelectLocation passes a message's location to the location selection client, and a close command
 * exists only when a close action was supplied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    public class MessageListViewModel : INotifyPropertyChanged, IMessageListViewModel
    {
        /// <summary>
        /// Chains to the other constructor, then adds the close command; a null action throws.
        /// </summary>
        public MessageListViewModel(ILocationSelectionClient locationSelectionClient, Action closeAction) :
            this(locationSelectionClient)
        {
            if (closeAction == null)
            {
                throw new ArgumentNullException(nameof(closeAction));
            }

            CloseCommand = new CloseButtonCommand(closeAction);
        }

        /// <summary>
        /// Without a close action CloseCommand stays null, so ShowCloseButton is false.
        /// </summary>
        public MessageListViewModel(ILocationSelectionClient locationSelectionClient)
        {
            this.locationSelectionClient = locationSelectionClient ?? throw new ArgumentNullException(nameof(locationSelectionClient));
            Messages = new ObservableCollection<DocumentMessage>();
        }

        public ObservableCollection<DocumentMessage> Messages
        {
            get { return messages; }
            private set
            {
                messages = value;
                OnPropertyChanged(nameof(Messages));
            }
        }

        /// <summary>
        /// The setter only stores and notifies; AddMessages and ClearMessages are what keep this in
        /// step with Messages.
        /// </summary>
        public int ErrorsCount
        {
            get { return errorsCount; }
            set
            {
                errorsCount = value;
                OnPropertyChanged(nameof(ErrorsCount));
            }
        }

        public int WarningsCount
        {
            get { return warningsCount; }
            set
            {
                warningsCount = value;
                OnPropertyChanged(nameof(WarningsCount));
            }
        }

        public int InformationCount
        {
            get { return informationCount; }
            set
            {
                informationCount = value;
                OnPropertyChanged(nameof(InformationCount));
            }
        }

        public bool ShowErrors
        {
            get { return showErrors; }
            set
            {
                showErrors = value;
                OnPropertyChanged(nameof(ShowErrors));
                // SettingsChanged is raised on every assignment, even when the value is unchanged.
                SettingsChanged?.Invoke(this, new MessageListSettingsChangedEventArgs(ResultMessageType.Error, value));
            }
        }

        public bool ShowWarnings
        {
            get { return showWarnings; }
            set
            {
                showWarnings = value;
                OnPropertyChanged(nameof(ShowWarnings));
                SettingsChanged?.Invoke(this, new MessageListSettingsChangedEventArgs(ResultMessageType.Warning, value));
            }
        }

        public bool ShowInformation
        {
            get { return showInformation; }
            set
            {
                showInformation = value;
                OnPropertyChanged(nameof(ShowInformation));
                SettingsChanged?.Invoke(this, new MessageListSettingsChangedEventArgs(ResultMessageType.Information, value));
            }
        }

        /// <summary>
        /// True when any shown type has at least one message; e.g. errors hidden with 3 errors, but
        /// information shown with 1 message, gives true.
        /// </summary>
        public bool HasVisibleMessage => (ShowErrors && ErrorsCount > 0) ||
                                         (ShowWarnings && WarningsCount > 0) ||
                                         (ShowInformation && InformationCount > 0);

        public bool ShowCloseButton => CloseCommand != null;

        public ICommand CloseCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts with an empty handler, so the event always has at least one subscriber.
        /// </summary>
        public event EventHandler<MessageListSettingsChangedEventArgs> SettingsChanged = (c, d) => { };

        public void ClearMessages()
        {
            Messages.Clear();
            ErrorsCount = 0;
            WarningsCount = 0;
            InformationCount = 0;
        }

        /// <summary>
        /// Null input is ignored. Messages of a type other than the three listed are still added
        /// but counted nowhere.
        /// </summary>
        public void AddMessages(IEnumerable<DocumentMessage> messages)
        {
            if (messages == null)
            {
                return;
            }

            foreach (var msg in messages)
            {
                Messages.Add(msg);

                switch (msg.MessageType)
                {
                    case ResultMessageType.Error:
                        ErrorsCount++;
                        break;
                    case ResultMessageType.Warning:
                        WarningsCount++;
                        break;
                    case ResultMessageType.Information:
                        InformationCount++;
                        break;
                }
            }
        }

        public void LoadMessages(IEnumerable<DocumentMessage> messages)
        {
            ClearMessages();
            AddMessages(messages);
        }

        /// <summary>
        /// Throws on null; types other than the three listed are never displayed.
        /// </summary>
        internal bool ShouldDisplayMessage(ResultMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            switch (message.MessageType)
            {
                case ResultMessageType.Error:
                    return ShowErrors;
                case ResultMessageType.Warning:
                    return ShowWarnings;
                case ResultMessageType.Information:
                    return ShowInformation;
                default:
                    return false;
            }
        }

        internal void SelectLocation(DocumentMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Prefers the sheet key when the message carries a non-empty Guid key, otherwise falls
            // back to the sheet name. If neither is present nothing is selected.
            if (message is DocumentMessage<Guid> castMessage &&
                castMessage.SheetKey != Guid.Empty)
            {
                locationSelectionClient.SelectLocation(castMessage.SheetKey, castMessage.Address);
            }
            else if (!String.IsNullOrEmpty(message.Sheet))
            {
                locationSelectionClient.SelectLocation(
                    message.Sheet,
                    message.Address);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged == null || String.IsNullOrEmpty(propertyName))
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Always executable; running it just invokes the action given to the constructor.
        /// </summary>
        private class CloseButtonCommand : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public CloseButtonCommand(Action action)
            {
                this.action = action ?? throw new ArgumentNullException(nameof(action));
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                action();
            }

            protected virtual void OnCanExecuteChanged(EventArgs e)
            {
                CanExecuteChanged?.Invoke(this, e);
            }

            private readonly Action action;
        }

        private readonly ILocationSelectionClient locationSelectionClient;

        private ObservableCollection<DocumentMessage> messages;

        private int errorsCount;

        private int warningsCount;

        private int informationCount;

        /// <summary>
        /// All three message types are shown until the user turns them off.
        /// </summary>
        private bool showErrors = true;

        private bool showWarnings = true;

        private bool showInformation = true;
    }
}
