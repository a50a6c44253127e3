using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Session is used to track an active user's session with Reporting Data Adapter and the ADVH Provider.
    /// </summary>
    /// <remarks>
    /// <para>To avoid timing out user sessions unnecessarily, every time a client request is processed
    /// the Provider's session will be reset. This will keep the user's session alive, and extend
    /// the session. When a Provider session is reset, the <see cref="Session.LastActive" /> property will also be updated.</para>
    /// </remarks>
    internal class Session
    {
        /// <summary>
        /// Default of one hour; the TimeSpan constructor and the Timeout setter replace it without
        /// any range check.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromMinutes(60);

        public Session() {}

        public Session(TimeSpan timeout)
        {
            this.timeout = timeout;
        }

        /// <summary>
        /// Gets or sets the Provider session timeout value.
        /// </summary>
        public TimeSpan Timeout { get { return timeout; } set { timeout = value; } }

        /// <summary>
        /// Gets or sets the time when the Provider session was last reset.
        /// </summary>
        public DateTime LastActive { get; set; }

        /// <summary>
        /// Starts the session.
        /// </summary>
        public void Start ()
        {
			// Stored in UTC so it compares directly with DateTime.UtcNow in the timeout check.
			LastActive = DateTime.UtcNow;
			Logger.WriteVerbose ("Session started: Timeout: {0}", timeout);
		}

        /// <summary>
        /// Resets the <see cref="LastActive"/> session.
        /// </summary>
        public void Reset()
        {
            // A session that has already expired is never extended; the caller gets
            // SessionTimeoutException and LastActive keeps its old value.
            if (HasSessionTimedOut()) {
                throw new SessionTimeoutException();
            }

            LastActive = DateTime.UtcNow;
        }

        /// <summary>
        /// Checks if session has timed out.
        /// </summary>
        public bool HasSessionTimedOut ()
        {
            // LastActive starts as default(DateTime) until Start runs, so an unstarted session
            // reads as timed out.
            return HasSessionTimedOut (LastActive.ToUniversalTime ());
        }

        /// <summary>
        /// Checks if session has timed out.
        /// </summary>
        public bool HasSessionTimedOut (DateTime lastActive)
        {
            // Strictly greater: with a 60 minute timeout, a session idle exactly 60 minutes is
            // still live. The lastActive argument is used as given, so it should already be UTC.
            return DateTime.UtcNow.Subtract (lastActive) > Timeout;
        }
    }
}
