using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Holds the changes for one row along with that row's identity. ChangeList keeps the change
    /// count in step with it.
    /// </summary>
    public class RowChanges
    {
        public RowInfo RowInfo { get; set; }

        /// <summary>
        /// Changes are kept in the order they were added; ChangeList.AddChange reads the first one
        /// to decide whether to check the plan.
        /// </summary>
        private List<Change> changes = new List<Change>();
        public IEnumerable<Change> Changes { get { return changes; } }

        public RowChanges(RowInfo rowInfo)
        {
            RowInfo = rowInfo;
        }

        /// <summary>
        /// Removes a change from the row.
        /// </summary>
        /// <param name="change">
        /// Change to be removed.
        /// </param>
        /// <returns>
        /// true if the change was located and removed; otherwise, false.
        /// </returns>
        public bool Remove(Change change)
        {
            return changes.Remove(change);
        }

        /// <summary>
        /// Adds a change to the row.
        /// </summary>
        /// <param name="change">
        /// Change to be added.
        /// </param>
        public void Add(Change change)
        {
            changes.Add(change);
        }
    }
}
