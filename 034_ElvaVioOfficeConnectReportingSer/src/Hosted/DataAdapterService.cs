/*
 * Runs a caller's asynchronous operation against a data adapter identified by a data instance or
 * an adapter id, with the connection details and credential supplied. The data-instance overload
 * only reads the instance's adapter id and forwards to the id overload. The id overload resolves
 * the adapter through the accessor, wraps the caller's delegate, and hands it to the action
 * executer together with the accessor, id and connection info. Only derived classes can construct
 * this service.
 */
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
    public class DataAdapterService
    {
        private readonly IDataAdapterAccessor adapterAccessor;
        private readonly IDataAdapterActionExecuter actionExecutor;

        protected DataAdapterService(
            IDataAdapterAccessor adapterAccessor,
            IDataAdapterActionExecuter actionExecutor)
        {
            // Both collaborators are required, so a null argument fails here rather than on the
            // first action call.
            this.adapterAccessor = Throw.IfNull(
                            adapterAccessor,
                            nameof(adapterAccessor));

            this.actionExecutor = Throw.IfNull(
                            actionExecutor,
                            nameof(actionExecutor));
        }

        protected async Task<T> ExecuteActionAsync<T>(
            DataInstance instance,
            ConnectionInfo connectionInfo,
            ICredential credential,
            Func<DataAdapter, Task<T>> action)
        {
            // The instance is checked here because its DataAdapterId is read before the other
            // overload can validate anything.
            Throw.IfNull(
                instance,
                nameof(instance));

            return await this.ExecuteActionAsync<T>(
                instance.DataAdapterId,
                connectionInfo,
                credential,
                action).ConfigureAwait(false);
        }

        protected async Task<T> ExecuteActionAsync<T>(
            int adapterId,
            ConnectionInfo connectionInfo,
            ICredential credential,
            Func<DataAdapter, Task<T>> action)
        {
            Throw.IfNull(
                connectionInfo,
                nameof(connectionInfo));

            Throw.IfNull(
                action,
                nameof(action));

            // The adapter is resolved from the id and connection before execution.
            var adapter = this.adapterAccessor.GetAdapter(
                adapterId,
                connectionInfo,
                false);

            var actionArguments = new DataAdapterActionArguments(
                adapter,
                credential);

            // The executer works with DataAdapterActionArguments, while callers supply a delegate
            // that takes only a DataAdapter. This wrapper adapts one to the other by passing just
            // args.DataAdapter to the caller's action.
            Func<DataAdapterActionArguments, Task<T>> wrapperActionAsync = async args =>
            {
                return await action(args.DataAdapter).ConfigureAwait(false);
            };

            // The executer gets the accessor, id and connection info as well as the wrapped
            // action. The result it produces is returned unchanged.
            var actionResult = await this.actionExecutor.Execute(
                wrapperActionAsync,
                this.adapterAccessor,
                adapterId,
                connectionInfo).ConfigureAwait(false);

            return actionResult;
        }
    }
}
