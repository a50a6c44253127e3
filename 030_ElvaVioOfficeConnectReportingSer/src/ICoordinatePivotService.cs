namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Service to Pivot the coordinates (Rows/Columns).
	/// </summary>
	public interface ICoordinatePivotService
	{
		/// <summary>
		/// Pivot the coordinates (Rows/Columns).
		/// </summary>
		void PivotCoordinate();
		/// <summary>
		/// Determining if a pivot can be called (ie, there are Columns and rows in a report part).
		/// </summary>
		bool CanPivotCoordinate();
	}

}
