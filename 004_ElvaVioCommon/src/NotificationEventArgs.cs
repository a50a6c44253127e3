using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Carries a message to be shown to the user by whoever handles the event.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// The text to show.
        /// </summary>
        public string Message { get; }
    }
}
