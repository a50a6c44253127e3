namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// A button that stands for a typed answer, returned by
    /// <see cref="ApplicationMessage.GetButtonResult{T}(string)"/> when it is pressed.
    /// </summary>
    public class ApplicationMessageButton<T> : ApplicationMessageButton
    {
        public ApplicationMessageButton(string id, string label, T value)
            : base(id, label)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
