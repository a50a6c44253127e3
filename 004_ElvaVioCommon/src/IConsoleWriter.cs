namespace ElvaVio.Common
{
    /// <summary>
    /// Sink for console text at a single destination.
    /// </summary>
    public interface IConsoleWriter
    {
        /// <summary>
        /// Writes a value to the console.
        /// </summary>
        void Write(string value);
    }
}
