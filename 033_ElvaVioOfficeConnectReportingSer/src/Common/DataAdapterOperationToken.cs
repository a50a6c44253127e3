/*
 * Holds two flags shared by every Execute call that uses one token: Canceled and ExceptionThrown.
 * They are stored as ints and accessed through Interlocked, so concurrent callers see each other's
 * updates.
 */
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public sealed class DataAdapterOperationToken
    {
        public bool Canceled
        {
            get
            {
                return Interlocked.CompareExchange(ref canceled, 1, 1) == 1;
            }

            set
            {
                Interlocked.Exchange(ref canceled, value ? 1 : 0);
            }
        }

        public bool ExceptionThrown
        {
            get
            {
                return Interlocked.CompareExchange(ref exceptionThrown, 1, 1) == 1;
            }

            set
            {
                Interlocked.Exchange(ref exceptionThrown, value ? 1 : 0);
            }
        }

        private int canceled;

        private int exceptionThrown;
    }
}
