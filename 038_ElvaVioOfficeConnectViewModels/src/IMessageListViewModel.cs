/*
 * Contract for a view model that lists DocumentMessage entries, keeps a count per message kind,
 * and has show/hide switches for errors, warnings and information, plus a close command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.ViewModels
{
    public interface IMessageListViewModel
    {
        ICommand CloseCommand { get; }
        int ErrorsCount { get; set; }
        bool HasVisibleMessage { get; }
        int InformationCount { get; set; }
        ObservableCollection<DocumentMessage> Messages { get; }
        bool ShowErrors { get; set; }
        bool ShowInformation { get; set; }
        bool ShowWarnings { get; set; }
        bool ShowCloseButton { get; }
        int WarningsCount { get; set; }
        
        /// <summary>
        /// Its args carry a ResultMessageType and an IsEnabled flag.
        /// </summary>
        event EventHandler<MessageListSettingsChangedEventArgs> SettingsChanged;

        void AddMessages(IEnumerable<DocumentMessage> messages);
        void ClearMessages();

        void LoadMessages(IEnumerable<DocumentMessage> messages);
    }
}
