using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The answer to an <see cref="ApplicationMessage"/>: which kind of button closed it and, for
    /// one of the message's own buttons, the typed value it stands for.
    /// </summary>
    public class ApplicationMessageButtonResult<T>
    {
        public ApplicationMessageButtonResult(MessageResult messageResult, T result)
        {
            MessageResult = messageResult;
            Result = result;
        }

        public MessageResult MessageResult { get; }

        public T Result { get; }
    }
}
