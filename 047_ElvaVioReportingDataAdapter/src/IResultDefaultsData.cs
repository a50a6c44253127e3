using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>Information about the axis defaults.</summary>
	/// <remarks>Returned by ExecuteQuery.</remarks>
	public interface IResultDefaultsData
	{
		/// <summary>Determines the default set of types that should be considered "used" on the input axis.</summary>
		IEnumerable<ReportElementType> GetTypesUsedOnAxis(int axisId);

		/// <summary>Gets the default set of elements of a specified type.</summary>
		IEnumerable<ReportElementIdentity> GetDefaultsOfType(ReportElementType type);
	}
}
