namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Includes the information for the set values operation.
    /// </summary>
    public class SetValuesInfoResult
    {
        /// <summary>
        /// Gets a value to indicate whether the cell is inside the targeted report scope.
        /// </summary>
        public bool IsInScope { get; }

        /// <summary>
        /// Gets a value indicating whether the values of the cell can be set or not.
        /// </summary>
        public bool CanSetValue { get; }

        /// <summary>
        /// Gets the custom error message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetValuesInfoResult"/> class.
        /// The class includes information about the set values operation.
        /// </summary>
        /// <param name="isInScope">The value of the cell is in or out of bound.</param>
        /// <param name="canSetValue">The value of the cell can be set or not.</param>
        /// <param name="message">The custom error message.</param>
        public SetValuesInfoResult(bool isInScope, bool canSetValue, string message) : this(isInScope, canSetValue)
        {
            // The chained constructor has already set CanSetValue, so this repeats it; only
            // Message is new, and it may be null or empty.
            CanSetValue = canSetValue;
            Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetValuesInfoResult"/> class.
        /// The class includes information about the set values operation.
        /// </summary>
        /// <param name="isInScope">The value of the cell is in or out of bound.</param>
        /// <param name="canSetValue">The value of the cell can be set or not.</param>
        public SetValuesInfoResult(bool isInScope, bool canSetValue) : this(isInScope)
        {
            // Chaining to the single-argument constructor sets IsInScope first; CanSetValue stays
            // false unless passed here.
            CanSetValue = canSetValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetValuesInfoResult"/> class.
        /// The class includes information about the set values operation.
        /// </summary>
        /// <param name="isInScope">The value of the cell is in or out of bound.</param>
        public SetValuesInfoResult(bool isInScope)
        {
            // With only this constructor, CanSetValue defaults to false and Message to null, so a
            // cell out of scope reads as not writable with no message.
            IsInScope = isInScope;
        }
    }
}
