/*
 * Wraps a single coordinate action: CanExecute reports asynchronously whether it can run, and
 * Execute runs it under a cancellation token.
 */
#region

using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Reporting.DataAdapter;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ICoordinateActionClient
    {
        Task<bool> CanExecute();

        Task Execute(CancellationToken cancellationToken);
    }
}
