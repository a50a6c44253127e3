namespace ElvaVio.OfficeConnect.Windows
{
    using System;

    /// <summary>
    /// Carries the kind of notification that was raised within the add-in.
    /// </summary>
    public class InternalNotificationEventArgs : EventArgs
    {
        public InternalNotificationEventArgs(NotificationType notificationType)
        {
            this.NotificationType = notificationType;
        }

        public NotificationType NotificationType { get; }
    }
}
