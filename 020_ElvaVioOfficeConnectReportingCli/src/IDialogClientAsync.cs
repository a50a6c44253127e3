/*
 * Declares awaitable dialogs for messages, errors and yes/no, yes/no/cancel and ok/cancel
 * questions; the ApplicationMessage overload completes with a string rather than nothing.
 */
using ElvaVio.Common;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IDialogClientAsync
    {
        Task ShowMessageAsync(string message);
        Task<string> ShowMessageAsync(ApplicationMessage message);
        Task ShowErrorAsync(string message);
        Task<bool> GetYesNoInputAsync(string message);
        Task<bool?> GetYesNoCancelInputAsync(string message);
        Task<bool> GetOkCancelInputAsync(string message);
    }
}
