/*
 * Wraps two adapter queries: the product features of an existing data instance, and the list of
 * data instances an adapter offers. Both go through the base class's ExecuteActionAsync, the first
 * keyed by the DataInstance and the second by a bare adapter id.
 */
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
    public class InstanceDataAdapterService : DataAdapterService, IInstanceDataAdapterService
    {
        public InstanceDataAdapterService(IDataAdapterAccessor adapterAccessor, IDataAdapterActionExecuter actionExecuter)
            : base(adapterAccessor, actionExecuter)
        {
        }

        public async Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(
            DataInstance dataInstance, ConnectionInfo connectionInfo, ICredential credential)
        {
            var result = await ExecuteActionAsync(
                dataInstance, connectionInfo, credential,
                d => d.GetSupportedInstanceFeaturesAsync(dataInstance)).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Takes an adapter id instead of a DataInstance because it lists instances, so none is
        /// chosen yet; no argument is null-checked.
        /// </summary>
        public async Task<DataInstanceResult> GetInstancesAsync(int adapterId, ConnectionInfo connectionInfo, ICredential credential)
        {
            var result = await ExecuteActionAsync(
                adapterId,
                connectionInfo,
                credential,
                d => d.GetDataInstancesAsync()).ConfigureAwait(false);

            return result;
        }
    }
}
