/*
 * Carries the outcome of checking where a label may be inserted: the start and length of the
 * checked selection, and whether that spot accepts an insertion.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class LabelInsertionValidationResult
    {
        public LabelInsertionValidationResult(int validatedSelectionStart, int validatedSelectionLength, bool isValidInsertionPoint)
        {
            ValidatedSelectionStart = validatedSelectionStart;
            ValidatedSelectionLength = validatedSelectionLength;
            IsValidInsertionPoint = isValidInsertionPoint;
        }

        public int ValidatedSelectionStart
        {
            get;
        }

        public int ValidatedSelectionLength
        {
            get;
        }

        public bool IsValidInsertionPoint
        {
            get;
        }
    }
}
