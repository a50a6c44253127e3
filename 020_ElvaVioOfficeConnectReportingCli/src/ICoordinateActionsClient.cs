/*
 * Checks, runs and tests the availability of coordinate actions looked up by Identity;
 * IsActionAvailable returns at once, while the other two return tasks.
 */
#region

using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ICoordinateActionsClient
    {
        Task<bool> CanExecute(Identity actionId);

        Task Execute(Identity actionId, CancellationToken cancellationToken);

        bool IsActionAvailable(Identity actionId);
    }
}
