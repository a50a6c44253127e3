using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Limits how many asynchronous operations run at the same time; the others wait for a free
    /// slot.
    /// </summary>
    internal class Throttler
    {
        /// <summary>
        /// The free slots.
        /// </summary>
        private readonly SemaphoreSlim semaphore;

        /// <summary>
        /// Initializes a new instance of the <see cref="Throttler"/> class.
        /// </summary>
        /// <param name="maxConcurrentOperations">The number of operations that may run at once.</param>
        public Throttler(int maxConcurrentOperations)
        {
            if (maxConcurrentOperations < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxConcurrentOperations));
            }

            this.semaphore = new SemaphoreSlim(maxConcurrentOperations, maxConcurrentOperations);
        }

        /// <summary>
        /// Runs the operation as soon as a slot is free.
        /// </summary>
        /// <typeparam name="T">The type of the result.</typeparam>
        /// <param name="operation">The operation.</param>
        /// <param name="cancellationToken">Cancels the wait for a slot.</param>
        /// <returns>The result of the operation.</returns>
        public async Task<T> ExecuteAsync<T>(Func<Task<T>> operation, CancellationToken cancellationToken)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            await this.semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return await operation().ConfigureAwait(false);
            }
            finally
            {
                this.semaphore.Release();
            }
        }
    }
}
