// Stands in for the maker's planning service: the session tickets it issues at log-in and checks
// on every call.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Issues, checks and ends session tickets. A ticket lapses after the session timeout passes
    /// without a call.
    /// </summary>
    public sealed class TicketStore
    {
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly TimeSpan timeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="TicketStore"/> class.
        /// </summary>
        public TicketStore(TimeSpan timeout)
        {
            this.timeout = timeout;
        }

        /// <summary>
        /// Gets the session timeout.
        /// </summary>
        public TimeSpan Timeout => this.timeout;

        /// <summary>
        /// Issues a new ticket for the user.
        /// </summary>
        public string Issue(ModelNode user)
        {
            string ticket = Guid.NewGuid().ToString("N");
            lock (this.sessions)
            {
                this.sessions[ticket] = new Session { User = user, LastUse = DateTime.UtcNow };
            }

            return ticket;
        }

        /// <summary>
        /// Gets the user of a live ticket and renews it, or null when the ticket is unknown or lapsed.
        /// </summary>
        public ModelNode Check(string ticket)
        {
            if (string.IsNullOrEmpty(ticket))
            {
                return null;
            }

            lock (this.sessions)
            {
                if (!this.sessions.TryGetValue(ticket, out Session session))
                {
                    return null;
                }

                if (DateTime.UtcNow - session.LastUse > this.timeout)
                {
                    this.sessions.Remove(ticket);
                    return null;
                }

                session.LastUse = DateTime.UtcNow;
                return session.User;
            }
        }

        /// <summary>
        /// Ends a ticket's session.
        /// </summary>
        public bool End(string ticket)
        {
            lock (this.sessions)
            {
                return ticket != null && this.sessions.Remove(ticket);
            }
        }

        private sealed class Session
        {
            public ModelNode User { get; set; }

            public DateTime LastUse { get; set; }
        }
    }
}
