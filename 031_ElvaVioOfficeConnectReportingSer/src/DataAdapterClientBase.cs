/*
 * Base class for the adapter clients. Each derived client wraps its service call in Execute, which
 * passes it to the action executer along with the adapter accessor, adapter id and connection
 * info. The executer calls back with an object whose Credential is fed into the wrapped call. The
 * DataInstance overload only null-checks the instance and forwards its DataAdapterId to the int
 * overload.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{

	#region Class

	public class DataAdapterClientBase
	{
		#region Fields

		private readonly IDataAdapterActionExecuter actionExecuter;
		private readonly IDataAdapterAccessor adapterAccessor;

		#endregion

		#region Constructors

		protected DataAdapterClientBase(IDataAdapterAccessor adapterAccessor, IDataAdapterActionExecuter actionExecuter)
		{
			this.actionExecuter = Throw.IfNull(actionExecuter, nameof(actionExecuter));
			this.adapterAccessor = Throw.IfNull(adapterAccessor, nameof(adapterAccessor));
		}

		#endregion

		#region Methods

		protected async Task<T> Execute<T>(Func<ICredential, Task<T>> action, DataInstance dataInstance, ConnectionInfo connectionInfo)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));

			var result = await Execute(action, dataInstance.DataAdapterId, connectionInfo).ConfigureAwait(false);

			return result;
		}

		protected async Task<T> Execute<T>(Func<ICredential, Task<T>> action, int adapterId, ConnectionInfo connectionInfo)
		{
			// The executer's argument a is reduced to its Credential before action runs, so
			// derived clients only ever see the credential. The result is returned as the executer
			// produces it.
			var result = await actionExecuter.Execute(a => action(a.Credential), adapterAccessor, adapterId, connectionInfo).ConfigureAwait(false);

			return result;
		}
		#endregion
	} // DataAdapterClientBase

	#endregion
}
