/*
 * Receives conflicting merge items and invalid changes together, so both can be resolved in one
 * call.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Planning.Sheets.Interfaces
{
    public interface IChangeConflictHandler
    {
        void ResolveConflicts(IEnumerable<MergeItem> conflictItems, IEnumerable<MergeItem> invalidChanges);
    }
}
