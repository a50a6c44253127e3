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
        Error = 3
    }
}
