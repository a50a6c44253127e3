namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// When reporting date/time ranges, specifies the granularity by which data is segmented and summed.
	/// ex. if you are reporting on a 3-month date range, you may specify months as the Duration
	/// for a MMM-YYYY format.
	/// </summary>
	public enum CalendarDurationRank
	{
		/// <summary>An unmodulated duration.</summary>
		None = 0,

		/// <summary>Duration(s) of one (1) day.</summary>
		Day = 20,

		/// <summary>Duration(s) of one (1) week.</summary>
		Week = 40,

		/// <summary>Duration(s) of one (1) calendar month.</summary>
		Month = 60,

		/// <summary>Duration(s) of three (3) calendar months.</summary>
		Quarter = 80,

		/// <summary>Duration(s) of twelve (12) calendar months.</summary>
		Year = 100
	}
}
