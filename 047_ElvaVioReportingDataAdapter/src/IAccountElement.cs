namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Interface that all accounts that wish to be displayable in the
	/// standard report elements fly-out must implement.
	/// </summary>
	public interface IAccountElement
	{
		/// <summary>
		/// True if the value is a contra (or negative) value.
		/// </summary>
		bool IsContraAccount { get; }
	}
}
