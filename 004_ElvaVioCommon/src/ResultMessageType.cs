namespace ElvaVio.Common
{
    public enum ResultMessageType
    {
        /// <summary>
        /// None is the default for an unset value and means no message category applies.
        /// </summary>
        None = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Info = Information,
        /// <summary>
        /// Trace and Trivia sit below every other type, so a severity that starts at Trivia is
        /// raised by any real message.
        /// </summary>
        Trace = -2,
        Trivia = -1,
        Success = 4,
        Failure = 5,
        Critical = 6,
        BadRequest = 7,
        Locked = 8,
        CellFormulaError = 9
    }
}
