namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
	/// <summary>
	/// Provides data adapter specific report settings.
	/// </summary>
	public class FinancialReportSettings : PlanningReportSettings
	{
		/// <summary>
		/// Gets whether the Relative Dates should be turned off.
		/// </summary>
		public override bool AreDatesRelativeDefault
		{
			// New financial reports default to fixed, not relative, dates.
			get { return false; }
		}

		/// <summary>
		/// Gets the default number digits to round values in a report.
		/// </summary>
		public override int RoundingDefault
		{
			// Zero digits means values are rounded to whole numbers by default.
			get { return 0; }
		}

		/// <summary>
		/// Gets whether or not to clear data on save.
		/// </summary>
		public override bool ClearDataOnSaveDefault
		{
			get { return false; }
		}

		/// <summary>
		/// Gets whether or not to enable support for unknown filters.
		/// </summary>
		public override bool EnableUnknownFilters
		{
			get { return true; }
		}
	}
}
