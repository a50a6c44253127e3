namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Integer enumeration of types of status for reversible actions.
    /// </summary>
    public enum ReversibleActionStatus
    {
        /// <summary>
        /// Unexecuted is the default until an action runs.
        /// </summary>
        Unexecuted,

        Executed,

        Reverted,

        NotExecuted = Unexecuted,

        Complete = Executed,

        Completed = Executed
    }
}
