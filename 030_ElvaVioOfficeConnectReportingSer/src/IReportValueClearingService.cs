namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Removes the report's refresh result from the workbook.
	/// </summary>
	public interface IReportValueClearingService
	{
		/// <summary>
		/// Clears the report's refresh result from an OfficeConnect workbook.
		/// </summary>
		void Clear();
	}
}
