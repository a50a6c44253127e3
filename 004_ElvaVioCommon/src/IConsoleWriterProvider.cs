namespace ElvaVio.Common
{
    /// <summary>
    /// Lets each log level be sent to its own console writer.
    /// </summary>
    public interface IConsoleWriterProvider
    {
        /// <summary>
        /// Return the IConsoleWriter to use for the provided LogLevel
        /// </summary>
        IConsoleWriter GetConsoleWriter(LogLevel logLevel);
    }
}
