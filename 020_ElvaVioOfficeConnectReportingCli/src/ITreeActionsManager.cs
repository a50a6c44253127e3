/*
 * Pairs each tree action with an awaitable Can check over the same items: applying items, or
 * applying their siblings or immediate descendants as a group. Drag and drop is split into a begin
 * call taking items, a drop returning a boolean, and a cancel; finding items is paired with the
 * CanFind flag.
 */
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ITreeActionsManager
    {
        Task<bool> Apply(IEnumerable<ITreeItem> items);
        Task<bool> CanApply(IEnumerable<ITreeItem> items);

        Task ApplySiblingsAsGroup(IEnumerable<ITreeItem> items);
        Task<bool> CanApplySiblingsAsGroup(IEnumerable<ITreeItem> items);

        Task ApplyImmediateDescendantsAsGroup(IEnumerable<ITreeItem> items);
        Task<bool> CanApplyImmediateDescendantsAsGroup(IEnumerable<ITreeItem> items);

        bool CanFind { get; }
        void OnBeginDragDrop(IEnumerable<ITreeItem> items);
        Task<bool> OnDragDrop();
        void CancelDragDrop();
        void Find(IEnumerable<ITreeItem> itemsToFind);
    }
}
