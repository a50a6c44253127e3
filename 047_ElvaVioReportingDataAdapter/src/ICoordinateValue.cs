namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents a cell value that pertains to a single coordinate (a new coordinate value render method).
	/// </summary>
	public interface ICoordinateValue
	{
		/// <summary>
		/// Gets the decimal value of the cell.
		/// </summary>
		decimal Value { get; }
	}
}
