/*
 * Resolves coordinate action requests through CoordinateActionDataAdapterService, wrapping each
 * call in the base class's Execute so that the adapter named by the data instance supplies the
 * credential. The caller's cancellation token is forwarded to the service together with that
 * credential.
 */
using System.Threading.Tasks;
using System.Threading;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Hosted;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{
	#region Class

	public sealed class CoordinateActionDataAdapterClient : DataAdapterClientBase, ICoordinateActionDataAdapterClient
	{
		#region Fields

		private readonly CoordinateActionDataAdapterService service;

		#endregion

		#region Constructors

		public CoordinateActionDataAdapterClient(
			IDataAdapterAccessor adapterAccessor,
			IDataAdapterActionExecuter actionExecuter)
			:
			base(adapterAccessor, actionExecuter)
		{
			service = new CoordinateActionDataAdapterService(adapterAccessor, actionExecuter);
		}
															#endregion
															
		public async Task<CoordinateActionResult> GetCoordinateActionResultAsync(CoordinateActionRequest request, DataInstance dataInstance, ConnectionInfo connectionInfo, CancellationToken cancellationToken)
		{
			Throw.IfNull(request, nameof(request));
			Throw.IfNull(dataInstance, nameof(dataInstance));
			Throw.IfNull(connectionInfo, nameof(connectionInfo));

			// The credential c comes from Execute, while cancellationToken goes only to the
			// service call. Execute itself receives no token, so it cannot be cancelled from here.
			var coordinateActionResult = await Execute(c => service.GetCoordinateActionResultAsync(request, dataInstance, connectionInfo, c, cancellationToken), dataInstance, connectionInfo)
				.ConfigureAwait(false);

			return coordinateActionResult;
		}
	} // CoordinateActionDataAdapterClient

	#endregion
}
