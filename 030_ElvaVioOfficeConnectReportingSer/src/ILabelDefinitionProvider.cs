using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Provides resolved label definitions - these are all supported label definitions for the currently active criteria.
	/// The current active object is retrieved from the criteria cache
	/// </summary>
	public interface ILabelDefinitionProvider
	{
		/// <summary>
		/// Get all the label types and for each label type all supported label definitions.
		/// </summary>
		/// <param name="document">Document model including the current active workbook</param>
		/// <param name="criteriaProvider">Provides the current active criteria</param>
		/// <returns>LabelType to LabelDefinitions mapping</returns>
		IEnumerable<LabelTypeInfo> GetLabelTypes(Document document, ICriteriaProvider criteriaProvider);
	}
}
