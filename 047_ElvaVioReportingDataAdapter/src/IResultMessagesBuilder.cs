using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Defines a mechanism for adding messages (warnings and status information) to the result.
	/// </summary>
	public interface IResultMessagesBuilder
	{
		/// <summary>Adds a message describing information about this result set.</summary>
		void AddMessage(ResultMessageType messageType, string message);

		/// <summary>Adds a message describing information about this result set.</summary>
		void AddMessage(ResultMessageType messageType, string message, IObjectTag tag);
	}
}
