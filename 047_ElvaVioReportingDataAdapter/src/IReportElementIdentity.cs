namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>An identity for a specific ReportElement instance.</summary>
	public interface IReportElementIdentity
	{
		/// <summary>Gets a value indicating whether the element is uncategorized.</summary>
		bool IsUncategorized { get; }

		/// <summary>Option that indicates the rollups of this report element.</summary>
		ReportElementRollupMode RollupMode { get; }

		/// <summary>Gets the element specific type.</summary>
		ReportElementType ElementType { get; }
	}
}
