using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// A button of an <see cref="ApplicationMessage"/>: the id the dialog returns when it is
    /// pressed, and its label.
    /// </summary>
    public class ApplicationMessageButton
    {
        /// <summary>
        /// The standard button that cancels the prompt.
        /// </summary>
        public static readonly ApplicationMessageButton Cancel = new ApplicationMessageButton("cancelButton", "Cancel");

        public ApplicationMessageButton(string id, string label)
        {
            Id = Throw.IfNullOrEmpty(id, nameof(id));
            Label = label;
        }

        public string Id { get; }

        public string Label { get; }
    }
}
