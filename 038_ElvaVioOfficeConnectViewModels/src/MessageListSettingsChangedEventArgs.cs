/*
 * Immutable event data pairing a ResultMessageType with an enabled flag, used as the argument of
 * IMessageListViewModel.SettingsChanged.
 */
namespace ElvaVio.OfficeConnect.ViewModels
{
    using System;

    using ElvaVio.Common;

    public class MessageListSettingsChangedEventArgs : EventArgs
    {
        public ResultMessageType ResultMessageType { get; }
      
        public bool IsEnabled { get; }

        public MessageListSettingsChangedEventArgs(ResultMessageType resultMessageType, bool isEnabled)
        {
            this.ResultMessageType = resultMessageType;
            this.IsEnabled = isEnabled;
        }
    }
}
