using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	#region Headers

	using System;

	#endregion

	/// <summary>
	/// Exception thrown when Expand Rows/Columns action yields more dimension members than allowed.
	/// </summary>
	public class ExpansionOutOfRangeException : Exception
	{
		/// <summary>
		/// Gets the expansion limit that was exceeded
		/// </summary>
		public ExpansionLimitType ExceededLimit { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpansionOutOfRangeException"/> class.
		/// </summary>
		public ExpansionOutOfRangeException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpansionOutOfRangeException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>		
		public ExpansionOutOfRangeException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpansionOutOfRangeException"/> class with a specified error message and the exceeded expansion limit.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="limit">The expansion limit that was exceeded.</param>
		public ExpansionOutOfRangeException(string message, ExpansionLimitType limit) : base(message)
		{
			// This is the only constructor that sets ExceededLimit. Instances built with the other
			// constructors leave it at the default value of ExpansionLimitType, so code that
			// reports the exceeded limit gets a meaningful value only from exceptions created
			// here. The private setter means the value cannot change after construction.
			this.ExceededLimit = limit;
		}

		/// <summary>
		///  Initializes a new instance of the <see cref="ExpansionOutOfRangeException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception. 
		/// </summary>
		/// <param name="message">The message that describes the error. </param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception. </param>
		public ExpansionOutOfRangeException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
