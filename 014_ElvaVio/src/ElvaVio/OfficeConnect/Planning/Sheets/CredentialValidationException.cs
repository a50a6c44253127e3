using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	/// <summary>Exception thrown when validating login credentials.</summary>
	/// <seealso cref="ElvaVio.Common.ProductException" />
	public class CredentialValidationException : ProductException
	{
		/// <summary>Initializes a new instance of the <see cref="CredentialValidationException"/> class.</summary>
		public CredentialValidationException()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="CredentialValidationException"/> class.</summary>
		/// <param name="message">The error message.</param>
		public CredentialValidationException(string message) : base(message)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="CredentialValidationException"/> class.</summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The inner exception.</param>
		public CredentialValidationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
