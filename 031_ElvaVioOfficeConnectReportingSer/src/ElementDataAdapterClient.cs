/*
 * Loads the report elements of a data instance in two separate Execute runs. The first validates
 * the credential through CredentialDataAdapterService. Only if that returns true does the second
 * fetch the elements through ElementDataAdapterService. A failed validation yields null rather
 * than an exception.
 */
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Hosted;
using ElvaVio.Reporting.DataAdapter;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{
	#region Class

	public class ElementDataAdapterClient : DataAdapterClientBase, IElementDataAdapterClient
	{
		#region Fields

		private readonly CredentialDataAdapterService credentialService;
		private readonly ElementDataAdapterService service;

		#endregion

		#region Constructors

		public ElementDataAdapterClient(IDataAdapterAccessor adapterAccessor, IDataAdapterActionExecuter actionExecuter)
			:
			base(adapterAccessor, actionExecuter)
		{
			service = new ElementDataAdapterService(adapterAccessor, actionExecuter);
			// Both services share the accessor and executer given to the base class.
			credentialService = new CredentialDataAdapterService(adapterAccessor, actionExecuter);
		}

		#endregion

		#region IElementDataAdapterClient Members

		public async Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, ConnectionInfo connectionInfo, CancellationToken cancellationToken)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));
			Throw.IfNull(connectionInfo, nameof(connectionInfo));

			// Each Execute call obtains its own credential from the executer, so validation and
			// fetching are independent executer runs.
			var validated = await Execute(c => credentialService.ValidateCredentialAsync(dataInstance, connectionInfo, c), dataInstance, connectionInfo).ConfigureAwait(false);
			// Null means the credential was not valid. ReportElementAccessFactory.Create returns
			// that null to its caller without caching anything.
			if (!validated)
				return null;

			// The cancellation token reaches only the element fetch, not the validation step.
			var elementResult = await Execute(c => service.GetElementsAsync(dataInstance, connectionInfo, c, cancellationToken), dataInstance, connectionInfo)
				.ConfigureAwait(false);

			return elementResult;
		}

		#endregion
	} // ElementDataAdapterClient

	#endregion
}
