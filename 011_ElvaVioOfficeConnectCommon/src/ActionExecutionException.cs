// ElvaVio.OfficeConnect.Common.ActionExecutionException
using System;

namespace ElvaVio.OfficeConnect.Common;

/// <summary>
/// Exception that ActionManager logs and then rethrows, throwing its inner exception instead when
/// one is set.
/// </summary>
public class ActionExecutionException : Exception
{
	public ActionExecutionException()
	{
	}

	public ActionExecutionException(string message)
		: base(message)
	{
	}

	public ActionExecutionException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
