/*
 * Result of a set-values request that records messages for each coordinate alongside the general
 * messages. Messages are keyed by the element identities converted to an EquatableSet<long>.
 * Messages for one coordinate accumulate in one list, in the order in which their adds took the
 * lock.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public sealed class SetValuesResult : Result
    {
        /// <summary>
        /// Concurrent dictionary allows coordinates to be added from several threads; each
        /// inner list is a plain List, so additions to it lock on the list.
        /// </summary>
        private readonly ConcurrentDictionary<EquatableSet<long>, List<ResultMessage>> coordinateMessages = new ConcurrentDictionary<EquatableSet<long>, List<ResultMessage>>();

        public SetValuesResult()
        {
        }

        public bool HasCoordinateMessages
        {
            get { return !this.coordinateMessages.IsEmpty; }
        }

        internal void AddCoordinateMessage(IEnumerable<ReportElementIdentity> elements, ResultMessage message)
        {
            Throw.IfNullOrEmpty(elements, "elements");
            Throw.IfNull(message, "message");

            // Under contention GetOrAdd may run the factory more than once, but it stores one list
            // and returns that list to every caller, so all adds for a key lock the same list.
            List<ResultMessage> list = this.coordinateMessages.GetOrAdd(elements.ToEquatableSet(), _ => new List<ResultMessage>());
            lock (list)
            {
                list.Add(message);
            }
        }

        public IEnumerable<ResultMessage> GetCoordinateMessages(IEnumerable<ReportElementIdentity> elements)
        {
            Throw.IfNullOrEmpty(elements, "elements");

            List<ResultMessage> messages;
            // The read-only wrapper is a view of the stored list, so it reflects messages added
            // afterwards.
            return this.coordinateMessages.TryGetValue(elements.ToEquatableSet(), out messages) ? messages.AsReadOnly() : Enumerable.Empty<ResultMessage>();
        }
    }
}
