using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Resolves a label definition to labels - a label definition might resolve to multiple labels.
	/// </summary>
	public interface ILabelDefinitionResolver
	{
		/// <summary>
		/// Resolves the supplied label definition input.
		/// </summary>
		/// <param name="labelDefinitions">Current active label definition.</param>
		/// <returns>Resolved label definition result.</returns>
		Task<ResolvedLabelDefinitionResult> ResolveAsync(IEnumerable<LabelDefinition> labelDefinitions);
	}

	/// <summary>
	/// Factory to create an ILabelDefinitionResolver.
	/// </summary>
	public interface ILabelDefinitionResolverFactory
	{
		/// <summary>
		/// Creates an  ILabelDefinitionResolver to resolve label definitions for system label types
		/// against the default provider information.
		/// </summary>
		/// <param name="workbookRuntimeInfo">Workbook and user information to set up default criteria runtime provider information.</param>		
		/// <param name="reportDate">Date of the report.</param>
		/// <param name="rounding">Rounding settings.</param>
		/// <param name="lastRefreshDate">Last refresh date.</param>
		/// <param name="dateTimeFormatInfo">Date and time format info for FormatDateTime label definitions.</param>		
		/// <returns>System level label definition, resolved against the default provider.</returns>
		ILabelDefinitionResolver CreateSystemLabelDefinitionResolver(
			WorkbookRuntimeInfo workbookRuntimeInfo,
			DateTime reportDate,
			Rounding rounding,
			DateTime lastRefreshDate,
			DateTimeFormatInfo dateTimeFormatInfo);

		/// <summary>
		/// Creates an ILabelDefinitionResolver to to resolve label definitions for instance label types.
		/// </summary>
		/// <param name="session">Last session to retrieve dynamic provider information</param>		
		/// <returns>Label definition for an instance label type</returns>
		ILabelDefinitionResolver CreateInstanceLabelDefinitionResolver(IInstanceDataAccess session);

		/// <summary>
		/// Creates an ILabelDefinitionResolver to to resolve label definitions for element label types.
		/// </summary>
		/// <param name="criteriaProvider">Criteria provider </param>		
		/// <param name="elementsProvider"> Element provider.</param>		
		/// <param name="session">The currently used session.</param>		
		/// <param name="reportDate">Date of the report.</param>
		/// <param name="sheet">The current sheet.</param>
		/// <param name="parts">Parts to scan for element names the dynamic provider knows.</param>		
		/// <returns> A label definition for an element label type</returns>
		ILabelDefinitionResolver CreateElementLabelDefinitionResolver(ICriteriaProvider criteriaProvider, IReportElementResultProvider elementsProvider, IInstanceDataAccess session, DateTime reportDate, Sheet sheet, params ReportPart[] parts);
	}
}
