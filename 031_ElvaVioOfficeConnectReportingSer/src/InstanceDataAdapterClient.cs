/*
 * Queries data instances and their product features through InstanceDataAdapterService, wrapping
 * each call in the base class's Execute so that the executer supplies the credential. The feature
 * lookup resolves the adapter from the given DataInstance. The instance listing takes no
 * DataInstance, so it uses the Execute overload that takes the adapter id directly.
 * DataAccessProviderFactory creates a new one of these for each InstanceProvider.
 */
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Hosted;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{
	#region Class

	internal sealed class InstanceDataAdapterClient : DataAdapterClientBase, IInstanceDataAdapterClient
	{
		#region Fields

		private readonly InstanceDataAdapterService service;

		#endregion

		#region Constructors

		public InstanceDataAdapterClient
		(
			IDataAdapterAccessor adapterAccessor,
			IDataAdapterActionExecuter actionExecuter)
			:
			base(adapterAccessor, actionExecuter)
		{
			// The service shares the accessor and executer passed to the base class.
			service = new InstanceDataAdapterService(adapterAccessor, actionExecuter);
		}

		#endregion

		#region IInstanceDataAdapterClient Members

		public async Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(DataInstance dataInstance, ConnectionInfo connectionInfo)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));
			Throw.IfNull(connectionInfo, nameof(connectionInfo));

			// The adapter id is read from dataInstance.DataAdapterId inside the base Execute.
			var productFeatures = await Execute(c => service.GetInstanceProductFeaturesAsync(dataInstance, connectionInfo, c), dataInstance, connectionInfo)
				.ConfigureAwait(false);

			return productFeatures;
		}

		public async Task<DataInstanceResult> GetInstancesAsync(int adapterId, ConnectionInfo connectionInfo)
		{
			Throw.IfNegative(adapterId, nameof(adapterId));
			Throw.IfNull(connectionInfo, nameof(connectionInfo));

			// adapterId is used twice: Execute uses it to choose the adapter, and the service uses
			// it for the listing itself.
			var instanceResult = await Execute(c => service.GetInstancesAsync(adapterId, connectionInfo, c), adapterId,
					connectionInfo)
				.ConfigureAwait(false);

			return instanceResult;
		}

		#endregion
	} // InstanceDataAdapterClient

	#endregion
}
