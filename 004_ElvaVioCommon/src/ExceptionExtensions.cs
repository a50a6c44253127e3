using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extensions for <see cref="Exception"/>.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Determines whether <paramref name="exception"/> leaves the process in a state where it
        /// must not be caught and handled: running out of memory or stack, a corrupted memory
        /// access, or an aborted thread.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static bool IsCriticalException(this Exception exception)
        {
            return exception is OutOfMemoryException
                || exception is StackOverflowException
                || exception is AccessViolationException
                || exception is SEHException
                || exception is ThreadAbortException;
        }

        /// <summary>
        /// Determines whether <paramref name="exception"/> is of type <typeparamref name="T"/>, or is an
        /// <see cref="AggregateException"/> that holds one.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static bool IsTypeOrAggregateOfType<T>(this Exception exception) where T : Exception
        {
            return exception is T
                || (exception is AggregateException aggregate && aggregate.Flatten().InnerExceptions.Any(e => e is T));
        }

        /// <summary>
        /// Returns the first exception of type <typeparamref name="T"/> in the chain that starts with
        /// <paramref name="exception"/> and follows the inner exceptions, or null when there is none.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static T Unwrap<T>(this Exception exception) where T : Exception
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current is T match)
                {
                    return match;
                }
            }

            return null;
        }
    }
}
