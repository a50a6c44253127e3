namespace ElvaVio.OfficeConnect.Common
{
    using ElvaVio.Connection;
    using System;

    /// <summary>
    /// Adds last-activity tracking to a credential store.
    /// </summary>
    public interface ISharedSessionService: IPersistedCredentialStore
    {
        /// <summary>
        /// Gets the date time when the session was last active
        /// </summary>
        DateTime LastActive { get; }

        /// <summary>
        /// Sets that the session was last active
        /// </summary>
        void SetLastActive();
    }
}
