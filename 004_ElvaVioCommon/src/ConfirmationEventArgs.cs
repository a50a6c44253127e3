/*
 * Notification arguments that ask a handler for a decision. IsYesNo is fixed at construction, and
 * Confirmed stays false unless a handler sets it.
 */
namespace ElvaVio.Common
{
    public class ConfirmationEventArgs : NotificationEventArgs
    {
        public bool Confirmed { get; set; } = false;

        public bool IsYesNo { get; }

        public ConfirmationEventArgs(string message, bool isYesNo)
            : base(message)
        {
            this.IsYesNo = isYesNo;
        }
    }
}
