using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Finds, replaces and removes element identities in report definitions. FindNext returns a
	/// single location per call. The All variants work across the given scope, and ReplaceAll and
	/// RemoveAll return one result per report part. Replace and Remove take no scope and return a
	/// single ReplaceResult. Existing and new identities are passed as separate sequences.
	/// </summary>
	public interface IFindReplaceService
	{
		/// <summary>
		/// Finds an identity in the report.
		/// </summary>
		/// <param name="scope"> Scope for find and replace</param>
		/// <param name="identities"> Identity used for find</param>
		/// <returns>Locations for the found element identity</returns>
		Location FindNext(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities);

		/// <summary>
		/// Finds all occurences of the given identities in the report.
		/// </summary>
		/// <param name="scope">The scope for find and replace.</param>
		/// <param name="identities">The element identities to find.</param>
		/// <returns>Results of the search.</returns> 
		IEnumerable<Location> FindAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities);

		/// <summary>
		/// Replaces an identity in the report definition.
		/// </summary>
		/// <param name="existingIdentities">Existing identities</param>
		/// <param name="newIdentities">New identities</param> 
		/// <returns>The replace results</returns>
		ReplaceResult Replace(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities);

		/// <summary>
		/// Replaces all occurences of an identity in the report definitions.
		/// </summary>
		/// <param name="scope">The scope for find and replace.</param>
		/// <param name="existingIdentities">The element identities to find.</param>
		/// <param name="newIdentities">The new identities to insert.</param>
		/// <returns>The replace results.</returns>
		IEnumerable<ReportPartReplaceResult> ReplaceAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities);

		/// <summary>
		/// Removes an identity from the report definition.
		/// </summary>
		/// <param name="existingIdentities">Existing identities</param>
		/// <returns>The remove results</returns>
		ReplaceResult Remove(IEnumerable<ReportElementIdentity> existingIdentities);

		/// <summary>
		/// Removes all occurrences of the given identities from all report definitions.
		/// </summary>
		/// <param name="scope">The scope for find and replace.</param>
		/// <param name="existingIdentities">The element identities to find.</param>
		/// <returns>The remove results.</returns>
		IEnumerable<ReportPartReplaceResult> RemoveAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities);
	}
}
