/*
 * Runs a caller's delegate, synchronous or asynchronous, and turns what it throws into a
 * DataAdapterException or a caller-chosen exception. The one-argument overloads pass a null
 * mapper, so the generic overloads fall back to wrapping with Strings.UnexpectedExceptionMessage.
 * A DataAdapterException passes through untouched. An AggregateException whose flattened inner
 * exception is a cancellation or DataAdapterException is unwrapped. Exceptions for which
 * IsCriticalException returns true are not caught.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    internal static class DataAdapterExecutor
    {
        public static T Execute<T>(Func<T> action)
        {
            // TException is fixed to Exception only to satisfy the constraint; the null mapper
            // selects the default wrapping.
            return Execute<T, Exception>(action, null);
        }

        public static Task<T> ExecuteAsync<T>(Func<Task<T>> action)
        {
            return ExecuteAsync<T, Exception>(action, null);
        }

        public static async Task<T> ExecuteAsync<T, TException>(Func<Task<T>> action, Func<Exception, TException> exception)
            where TException : Exception
        {
            try
            {
                // Awaiting inside the try lets a faulted task reach the catch blocks below;
                // ConfigureAwait(false) skips resuming on the captured context.
                return await action().ConfigureAwait(false);
            }
            catch (DataAdapterException)
            {
                throw;
            }
            catch (AggregateException ex) when (ShouldCatchAggregateException(ex.Flatten()))
            {
                throw ex.InnerException;
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                // The mapper is optional, and its returned exception is thrown in place of the
                // default wrapper.
                if (exception != null)
                {
                    throw exception(ex);
                }

                throw new DataAdapterException(Strings.UnexpectedExceptionMessage, ex);
            }
        }

        public static T Execute<T, TException>(Func<T> action, Func<Exception, TException> exception)
            where TException : Exception
        {
            try
            {
                return action();
            }
            catch (DataAdapterException)
            {
                throw;
            }
            catch (AggregateException ex) when (ShouldCatchAggregateException(ex.Flatten()))
            {
                throw ex.InnerException;
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                if (exception != null)
                {
                    throw exception(ex);
                }

                throw new DataAdapterException(Strings.UnexpectedExceptionMessage, ex);
            }
        }

        private static bool ShouldCatchAggregateException(AggregateException ex)
        {
            // The argument is the flattened aggregate, so nested aggregates are looked through.
            return ex.InnerException is OperationCanceledException || ex.InnerException is DataAdapterException;
        }
    }
}
