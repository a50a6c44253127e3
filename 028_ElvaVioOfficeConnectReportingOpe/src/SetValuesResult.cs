using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Result of the SetValues operation.
    /// </summary>
    public class SetValuesResult
    {
        /// <summary>
        /// Gets a value indicating whether the Set Values operation is succeeded or not.
        /// </summary>
        public bool Succeeded { get; }

        /// <summary>
        /// Gets an error message if the Set Values operation is not succeeded.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the result of the VerifyWritebackCoordinates operation.
        /// </summary>
        public WriteCoordinatesResult WriteCoordinatesResult { get; }

        /// <summary>
        /// Gets the report scope of the VerifyWritebackCoordinates operation.
        /// </summary>
        public ReportScope ReportScope { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetValuesResult"/> class.
        /// This class includes result of the SetValues operation, which is the result of the VerifyWritebackCoordinates and the success status.
        /// </summary>
        /// <param name="writeCoordinatesResult">Contains the result of the call of VerifyWritebackCoordinates.</param>
        /// <param name="reportScope">Contains the result of the VerifyWritebackCoordinates.</param>
        /// <param name="success">Determines whether the operation succeeded or not.</param>
        public SetValuesResult(WriteCoordinatesResult writeCoordinatesResult, ReportScope reportScope, bool success)
        {
            // The coordinates result is required and a null one fails here; the report scope may
            // be null, so callers must check it before use.
            WriteCoordinatesResult = Throw.IfNull(writeCoordinatesResult, nameof(writeCoordinatesResult));
            ReportScope = reportScope;
            // Success is stored as passed and is not derived from the coordinates result or the
            // scope, so the caller keeps them consistent.
            Succeeded = success;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetValuesResult"/> class.
        /// This class includes result of the SetValues operation, which is the result of the VerifyWritebackCoordinates and the success status and an error message.
        /// </summary>
        /// <param name="writeCoordinatesResult">Contains the result of the call of VerifyWritebackCoordinates.</param>
        /// <param name="reportScope">Contains the result of the VerifyWritebackCoordinates.</param>
        /// <param name="success">Determines whether the operation succeeded or not.</param>
        /// <param name="message">Error message.</param>
        public SetValuesResult(WriteCoordinatesResult writeCoordinatesResult, ReportScope reportScope, bool success, string message) : this(writeCoordinatesResult, reportScope, success)
        {
            // This overload demands a non-empty message, failing on null or empty; the
            // three-argument constructor leaves Message null, which lets callers tell a result
            // with an error text apart from one without.
            Message = Throw.IfNullOrEmpty(message, nameof(message));
        }
    }
}
