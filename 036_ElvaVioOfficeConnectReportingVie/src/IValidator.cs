/*
 * Declares a pass-or-fail check that also exposes a message string.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface IValidator
    {
        bool Validate();
        string Message { get; }
    }
}
