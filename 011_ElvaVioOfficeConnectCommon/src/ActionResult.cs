// ElvaVio.OfficeConnect.Common.ActionResult
using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common;

/// <summary>
/// Outcome of an action: an end state plus an optional message. default(ActionResult) has a null
/// Message.
/// </summary>
public struct ActionResult : IEquatable<ActionResult>
{
	/// <summary>
	/// Success carries a null Message. ReversibleAction compares results to it with ==, so a
	/// Success result that carries a message does not count as success there.
	/// </summary>
	public static readonly ActionResult Success = new ActionResult(ActionEndState.Success);

	public static readonly ActionResult Canceled = new ActionResult(ActionEndState.Canceled);

	public static readonly ActionResult Failed = new ActionResult(ActionEndState.Failed);

	public ActionEndState EndState { get; }

	public string Message { get; }

	/// <summary>
	/// The only constructor that leaves Message null. The message-taking constructors reject null
	/// or whitespace text.
	/// </summary>
	public ActionResult(ActionEndState endState)
	{
		EndState = endState;
		Message = null;
	}

	/// <summary>
	/// Shorthand for a Failed result with an explanation.
	/// </summary>
	public ActionResult(string message)
		: this(ActionEndState.Failed, message)
	{
	}

	public ActionResult(ActionEndState endState, string message)
	{
		if (string.IsNullOrWhiteSpace(message))
		{
			throw new ArgumentException("The message cannot be null or empty.", "message");
		}
		EndState = endState;
		Message = message;
	}

	public override bool Equals(object obj)
	{
		if (obj is ActionResult)
		{
			return Equals((ActionResult)obj);
		}
		return false;
	}

	/// <summary>
	/// Messages compare ordinally ignoring case, so Failed with "Error" equals Failed with "ERROR".
	/// </summary>
	public bool Equals(ActionResult other)
	{
		if (EndState == other.EndState)
		{
			if (Message == null && other.Message == null)
			{
				return true;
			}
			return string.Equals(Message, other.Message, StringComparison.OrdinalIgnoreCase);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return GeneralUtility.CombineHashCodes(EndState, Message);
	}

	public static bool operator ==(ActionResult result1, ActionResult result2)
	{
		return result1.Equals(result2);
	}

	public static bool operator !=(ActionResult result1, ActionResult result2)
	{
		return !(result1 == result2);
	}
}
