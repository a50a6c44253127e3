namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The result of validating a proposed label insertion location for partial HSL tokens
    /// </summary>
    internal class LabelInsertionValidationResult
    {
        /// <summary>
        /// Gets the starting index of the validated selection
        /// </summary>
        public int ValidatedSelectionStart { get; }

        /// <summary>
        /// Gets the length of the validated selection
        /// </summary>
        public int ValidatedSelectionLength { get; }

        /// <summary>
        /// Gets a value indicating whether the validated insertion point is valid
        /// </summary>
        public bool IsValidInsertionPoint { get; }

        /// <summary>
        /// Initialize a new <see cref="LabelInsertionValidationResult"/>
        /// </summary>
        public LabelInsertionValidationResult(int validatedSelectionStart, int validatedSelectionLength, bool isValidInsertionPoint)
        {
            // A false validity flag means the start was moved so the insertion lands inside an
            // existing token.
            ValidatedSelectionStart = validatedSelectionStart;
            ValidatedSelectionLength = validatedSelectionLength;
            IsValidInsertionPoint = isValidInsertionPoint;
        }
    }
}
