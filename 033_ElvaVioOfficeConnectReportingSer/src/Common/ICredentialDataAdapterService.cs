/*
 * Contract that checks a credential against a data instance over a connection and returns whether
 * it was accepted.
 */
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICredentialDataAdapterService
    {
        Task<bool> ValidateCredentialAsync(DataInstance dataInstance, ConnectionInfo connectionInfo, ICredential credential);
    }
}
