/*
 * Runs one fixed coordinate action through operations built by a factory, and passes successful
 * results on to a derived class.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public abstract class CoordinateActionClient:ICoordinateActionClient
    {
        private readonly CoordinateAction coordinateAction;
        private readonly ICoordinateOperationFactory coordinateOperationFactory;

        /// <summary>
        /// Derived classes decide what a successful result means for the user; this is awaited at
        /// the end of Execute.
        /// </summary>
        protected abstract Task HandleResult(CoordinateActionResult result);

        protected CoordinateActionClient(
            CoordinateAction coordinateAction,
            ICoordinateOperationFactory coordinateOperationFactory)
        {
            this.coordinateAction = Throw.IfNull(coordinateAction, nameof(coordinateAction));
            this.coordinateOperationFactory = Throw.IfNull(coordinateOperationFactory, nameof(coordinateOperationFactory));
        }

        public async Task<bool> CanExecute()
        {
            return await this.CreateOperation().CanExecute().ConfigureAwait(false);
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
           // A null result, or one whose Success is not true, ends quietly, so HandleResult only
           // ever sees successful results.
           if (await this.CreateOperation().Execute(cancellationToken).ConfigureAwait(false) is not { Success: true } result)
            {
                return;
            }

            await this.HandleResult(result).ConfigureAwait(false);
        }

        /// <summary>
        /// Each CanExecute and Execute call asks the factory for a fresh operation, so no operation
        /// is kept between calls.
        /// </summary>
        private ICoordinateOperation CreateOperation()
        {
            return this.coordinateOperationFactory.Create(this.coordinateAction);
        }
    }
}
