namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Answer to the prompt shown when an operation would break an existing group; Unknown is zero
    /// so a default value means no answer was given.
    /// </summary>
    public enum BreakGroupPromptResponse
    {
        Unknown = 0,    // Used when not relevant (e.g. we're replacing a Thing with an actual Thing)
        Break,          // Indicates that the user choose to destroy the existing group
        Keep,           // Indicates that the user chose to keep the existing group and make no modificaitons
        Cancel,         // Indicate that the user chose to cancel the entire operation, including the replacement of the existing Thing

        None = Unknown,
        BreakGroup = Break,
        Yes = Break,
        OkToAll = Break,
        AllBreakGroup = Break,
        NoBreak = Keep,
        ApplyToGroup = Keep,
        ApplyToExisting = Keep,
        OkToJustThis = Keep,
        BreakGroupPartOnly = Keep,
    }
}
