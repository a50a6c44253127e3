using System.Collections.Generic;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Find, replace and remove of report elements by identity. Replace and Remove take no scope
    /// and return a single ReplaceResult for one occurrence. ReplaceAll and RemoveAll take a scope
    /// and return one result per report part. FindNext starts from the active selection, while
    /// FindAll covers the whole scope.
    /// </summary>
    public interface IFindReplaceService
    {
        /// <summary>
        /// Finds the next "identity" within given scope starting from active selection.
        /// </summary>
        /// <param name="identities">The identities to find</param>
        /// <returns>location for the next occurence of any of identities</returns>
        Locations.Location FindNext(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities);

        /// <summary>
        /// Finds all the occurences of "identities" within given scope.
        /// </summary>
        /// <param name="identities">The identities to find</param>
        /// <returns>List of locations where identities occur.</returns>
        IEnumerable<Locations.Location> FindAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities);

        /// <summary>
        /// Replaces an occurance of an existing element (non-Empty) with a new element
        /// </summary>
        /// <param name="existingIdentities">the existing identities in report that need replacing</param>
        /// <param name="newIdentities">the new identities to replace existingIdentities</param>
        /// <returns>the number of enumerations that were replaced</returns>
        DocumentModel.ReplaceResult Replace(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities);

        /// <summary>
        /// Replaces existing element (non-Empty) with a new element
        /// </summary>
        /// <param name="scope">the scope to replace in, can be either selected sheets or the entire book</param>
        /// <param name="existingIdentities">the existing identities in report that need replacing</param>
        /// <param name="newIdentities">the new identities to replace existingIdentities</param>
        /// <returns>the number of enumerations that were replaced</returns>
        IEnumerable<DocumentModel.ReportPartReplaceResult> ReplaceAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities);

        /// <summary>
        /// Removes an occurance of an existing element (non-Empty)
        /// </summary>
        /// <param name="existingIdentities">the existing identities in report that need replacing</param>
        /// <returns>the number of enumerations that were replaced</returns>
        DocumentModel.ReplaceResult Remove(IEnumerable<ReportElementIdentity> existingIdentities);

        /// <summary>
        /// Removes existing element (non-Empty)
        /// </summary>
        /// <param name="scope">the scope to replace in, can be either selected sheets or the entire book</param>
        /// <param name="existingIdentities">the existing identities in report that need replacing</param>
        /// <returns>the number of enumerations that were replaced</returns>
        IEnumerable<DocumentModel.ReportPartReplaceResult> RemoveAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities);
    }
}
