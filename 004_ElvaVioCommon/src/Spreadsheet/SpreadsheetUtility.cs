using ElvaVio.Common;
using System;
using System.Threading.Tasks;

namespace ElvaVio.Common.Spreadsheet
{
    /// <summary>
    /// Contains helper methods for working with cell references and columns.
    /// </summary>
    public static class SpreadsheetUtility
    {
        /// <summary>
        /// Takes a column index and returns the column name.
        /// </summary>
        /// <param name="index">The one-based index.</param>
        /// <returns>A string representing a column name.</returns>
        /// <example>The column index of 1 is A, 2 is B etc.</example>
        public static string GetColumnName(int index)
        {
            // Taken from: https://stackoverflow.com/questions/181596/how-to-convert-a-column-number-e-g-127-
            // into-an-excel-column-e-g-aa
            string columnName = string.Empty;

            // Zero and negative values give the empty string rather than throwing.
            if(index <= 0)
            {
                return string.Empty;
            }

            while (index > 0)
            {
                // The value is taken minus one because the letters run 1 to 26 with no zero digit.
                // For 28: (27 % 26) = 1 gives 'B', then index becomes 1, giving 'A', so the result
                // is "AB".
                int modulo = (index - 1) % 26;
                columnName = Convert.ToChar(65 + modulo) + columnName;
                // Subtracting the digit makes the division exact. For 26: modulo 25 gives 'Z',
                // then (26 - 25) / 26 = 0, so the loop stops at "Z".
                index = (index - modulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Synchronous form, which wraps the result of action in a completed task and delegates to
        /// the async loop.
        /// </summary>
        public static async Task TryExecute(
                Func<bool> action,
                int waitTimeBetweenAttemptsInMilliseconds,
                TimeSpan timeout,
                IProgress<ProgressStatus> progressProvider,
                string currentMessage,
                string waitMessage,
                System.Threading.CancellationToken cancellationToken
            )
        {
            await TryExecute(
                    () => Task.FromResult(action()),
                    waitTimeBetweenAttemptsInMilliseconds,
                    timeout,
                    progressProvider,
                    currentMessage,
                    waitMessage,
                    cancellationToken
                ).ConfigureAwait(false);
        }

        /// <summary>
        /// Calls action repeatedly until it returns true. Each failed attempt is followed by a
        /// pause. The loop throws TimeoutException once timeout has elapsed, or
        /// OperationCanceledException when cancellation is requested.
        /// </summary>
        public static async Task TryExecute(
                Func<Task<bool>> action, 
                int waitTimeBetweenAttemptsInMilliseconds, 
                TimeSpan timeout, 
                IProgress<ProgressStatus> progressProvider,
                string currentMessage,
                string waitMessage,
                System.Threading.CancellationToken cancellationToken
            )
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Uses local wall-clock time, so a clock change while waiting affects how long the
            // loop runs.
            DateTime startTime = DateTime.Now;
            var waitMessagesDisplayed = false;
            while (true)
            {
                // Cancellation is checked only at the start of each attempt; the delay itself does
                // not observe the token.
                cancellationToken.ThrowIfCancellationRequested();

                // The check runs before each attempt, so a zero timeout throws without ever
                // calling action.
                var shouldTimeout = DateTime.Now.Subtract(startTime) >= timeout;
                if (shouldTimeout)
                {
                    throw new TimeoutException();
                }

                if (await action().ConfigureAwait(false))
                {
                    // The current message is reported again only if a wait message replaced it, so
                    // nothing extra is reported when the first attempt succeeds.
                    if (waitMessagesDisplayed)
                        progressProvider?.Report(
                            new ProgressStatus(currentMessage)
                        );
                    break;
                }

                // Not ready, wait waitTimeBetweenAttempts ms and try next iteration
                if (progressProvider != null && (!string.IsNullOrEmpty(waitMessage)))
                {
                    progressProvider.Report(
                        new ProgressStatus(waitMessage)
                        );
                    waitMessagesDisplayed = true;
                }

                // Yield for a minimal amount of time so that the UI thread can be used in the calling code
                await Task.Delay(waitTimeBetweenAttemptsInMilliseconds).ConfigureAwait(false);
            }
        }
    }
}
