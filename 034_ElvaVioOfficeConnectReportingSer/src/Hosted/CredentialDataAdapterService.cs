/*
 * Checks a credential against a data instance's adapter by running a validation delegate through
 * the base class's ExecuteActionAsync and returning its boolean result.
 */
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
    public class CredentialDataAdapterService : DataAdapterService, ICredentialDataAdapterService
    {
        public CredentialDataAdapterService(IDataAdapterAccessor adapterAccessor,
            IDataAdapterActionExecuter actionExecuter) : base(adapterAccessor, actionExecuter)
        {
        }

        /// <summary>
        /// The same credential goes to ExecuteActionAsync alongside the connection info and is also
        /// captured in the delegate as the value the adapter validates.
        /// </summary>
        public async Task<bool> ValidateCredentialAsync(DataInstance dataInstance, ConnectionInfo connectionInfo,
            ICredential credential)
        {
            // Nothing is null-checked here. The adapter validates the credential parameter.
            var result = await ExecuteActionAsync(
                dataInstance, connectionInfo, credential,
                d => d.ValidateCredentialAsync(credential)).ConfigureAwait(false);

            return result;
        }
    }
}
