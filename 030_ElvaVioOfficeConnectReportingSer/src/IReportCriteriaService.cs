using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;


namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
	/// Interface for criteria service class.
	/// </summary>
	public interface IReportCriteriaService
	{
		/// <summary>
		/// Returns whether the criteria is enabled.
		/// </summary>
		bool IsCriteriaEnabled { get; }

		/// <summary>
		/// Returns current report criteria.
		/// </summary>
		ReportCriteria Criteria { get; }

		/// <summary>
		/// Enables or disables the elements supplied by adding to or removing from criteria. Intended to be used 
		/// from the selection taskpane.
		/// </summary>
		/// <param name="elements">First element in the collection is the base element.</param>
		/// <param name="enabled">If true, enable the elements.</param>
		/// <param name="enableUnknownElements">If true, enable even unknown elements</param>
		/// <remarks>The criteria will be refreshed after the elements have been added or removed.</remarks>
		void EnableElements(IEnumerable<ReportElementIdentity> elements, bool enabled, bool enableUnknownElements);

		/// <summary>
		/// Adds and removes the elements supplied from criteria. 
		/// </summary>
		/// <param name="addElements">Collection of elements to add.</param> 
		/// <param name="removeElements">Collection of elements to remove.</param> 
		void AddRemoveElements(IEnumerable<ReportElementIdentity> addElements, IEnumerable<ReportElementIdentity> removeElements);

		/// <summary>
		/// Sets whether the criteria is enabled.
		/// </summary>
		/// <param name="enabled">If true, the criteria is enabled.</param>
		void SetCriteriaEnabled(bool enabled);
	}
}
