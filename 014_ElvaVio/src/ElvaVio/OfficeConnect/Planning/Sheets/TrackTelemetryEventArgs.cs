namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	using System;

	/// <summary>
	/// Provides data about a tracked telemetry request.
	/// </summary>
	public class TrackTelemetryEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ElvaVio.OfficeConnect.Planning.Sheets.TrackTelemetryEventArgs"/> class.
		/// </summary>
		/// <param name="correlationId">The correlation id.</param>
		/// <param name="success">True if the request succeeded.</param>
		/// <param name="message">The error message.</param>
		/// <param name="exception">The error exception.</param>
		public TrackTelemetryEventArgs(Guid correlationId, bool success, string message, Exception exception)
		{
			// Values are captured once; all properties are read-only. Success may be true while
			// message and exception are null.
			this.CorrelationId = correlationId;
			this.Success = success;
			this.Message = message;
			// Exception can be null even when Success is false, in which case Message alone
			// describes the failure.
			this.Exception = exception;
		}

		/// <summary>
		/// Gets the correlation id.
		/// </summary>
		/// <value>The correlation id.</value>
		public Guid CorrelationId { get; }

		/// <summary>
		/// Represents success of the request.
		/// </summary>
		/// <value>True if request is success, otherwise false.</value>
		public bool Success { get; }

		/// <summary>
		/// Represents an error message.
		/// </summary>
		/// <value>The error message.</value>
		public string Message { get; }

		/// <summary>
		/// Represents an unhandled exception.
		/// </summary>
		/// <value>The error exception.</value>
		public Exception Exception { get; }
	}
}
