namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Class for storing the result of cell value selection.
    /// </summary>
    /// <typeparam name="T">The type of the item.</typeparam>
    public class CellValueSelectionResult<T>
    {
        /// <summary>
        /// Gets a value indicating whether has a user has canceled the cell value selection.
        /// </summary>
        public bool Canceled { get; }

        /// <summary>
        /// Gets the selected value.
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The selected value.</param>
        public CellValueSelectionResult(T value)
        {
            // Canceled stays false on this path.
            Value = value;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cancled">Whether the user has cancled the cell value selection.</param>
        public CellValueSelectionResult(bool cancled)
        {
            // Value keeps its default here, so callers should look at Canceled first.
            Canceled = cancled;
        }
    }
}
