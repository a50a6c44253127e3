namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    ///     This interface represents the ability to save a clipboard data against the host and have the capability to 
    ///     paste the data at any point of time.
    /// </summary>
    public interface IClipboardClient<T> where T : class, new()
    {
        /// <summary>
        ///     This will let the caller know that the clipboard is filled with data or not.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Stores the given data into the clipboard.
        /// </summary>
        void SetData(T data);

        /// <summary>
        /// Reads the data from the clipboard
        /// </summary>
        T ReadData();

        /// <summary>
        /// This will clear the clipboard
        /// </summary>
        void Clear();
    }
}
