namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	using ElvaVio.OfficeConnect.Windows;
	using System.Windows;

	/// <summary>
	/// An immutable class to wrap the result of a web service call.
	/// </summary>
	public class WebServiceResult
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceResult"/> class.
		/// </summary>
		/// <param name="success">Value indicating whether the method was successful.</param>
		/// <param name="message">The message.</param>
		public WebServiceResult(bool success, string message)
		{
			// Values are fixed at construction; Message can be null or carry text for either
			// outcome.
			this.Success = success;
			this.Message = message;
		}

		#region properties
		/// <summary>
		/// Gets a value indicating whether the method was successful.
		/// </summary>
		/// <value>
		/// <c>true</c> if the method was successful; otherwise, <c>false</c>.
		/// </value>
		public bool Success { get; }

		/// <summary>
		/// Gets the excel return message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; }
		#endregion
	}
}
