using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Class to invoke the action on data provider which returns a generic result.
    /// </summary>
    /// <typeparam name="T">The type of the object returned from executing the action.</typeparam>
    public class PlanningDataProviderActionExecutor<T>
    {
        private readonly IPlanningDataProviderAction<T> providerAction;

        private readonly IPlanningDataProvider planningDataProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningDataProviderActionExecutor{T}"/> class.
        /// </summary>
        /// <param name="planningDataProvider">An instance of Planning provider.</param>
        /// <param name="providerConsumer">An instance of a data provider action handler.</param>
        public PlanningDataProviderActionExecutor(IPlanningDataProvider planningDataProvider, IPlanningDataProviderAction<T> providerConsumer)
        {
            this.planningDataProvider = planningDataProvider ?? throw new ArgumentNullException(nameof(planningDataProvider));
            this.providerAction = providerConsumer ?? throw new ArgumentNullException(nameof(providerConsumer));
        }

        /// <summary>
        /// Execute the action on the data provider and get a raw data response.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>The result of the execution.</returns>
        public T PerformAction(CancellationToken cancellationToken)
        {
            // The action starts before the cancellation check, so work may already be under way
            // when this throws. Failures surface from Result wrapped in an AggregateException.
            Task<T> task = this.PerformActionAsync(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            return task.Result;
        }

        /// <summary>
        /// Execute the action on the data provider and get a raw data response.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task<T> PerformActionAsync(CancellationToken cancellationToken)
        {
            T result = await this.providerAction.ExecuteAsync(cancellationToken).ConfigureAwait(false);
            // Only the versioned provider has a completion step. It runs after the action
            // succeeds, so the version file is written after any responses the action cached. An
            // exception from the action skips it.
            if (planningDataProvider is PlanningVersionedDataProvider versionedDataProvider)
            {
                await versionedDataProvider.OnDataRetrievalComplete(cancellationToken).ConfigureAwait(false);
            }

            return result;
        }
    }
}
