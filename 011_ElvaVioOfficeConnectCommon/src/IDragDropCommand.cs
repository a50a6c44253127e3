namespace ElvaVio.OfficeConnect.Common
{
    using System.Windows.Input;

    /// <summary>An <see cref="ICommand"/> that involve drag and drop operations, as such, they can be canceled during the drag operation.</summary>
    public interface IDragDropCommand : ICommand
    {
        /// <summary>
        /// Cancels the drag operation.
        /// </summary>
        void Cancel();
    }
}
