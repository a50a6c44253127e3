/*
 * Resolves a typed item for a planning cell from a typed name and writes that item's name into the
 * cell. Subclasses supply lookup by name or by id, display names and a selection tree. A single
 * match is taken at once. Several matches open a dimension picker through the session. If the
 * picker is dismissed, the cell is restored from the sheet's stored value id.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.Common;
    using Common;
    using Interfaces;
    using ViewModels;

    internal abstract class CellValueSelectionHelper<TColumn, TItem> where TItem : class
    {
        private readonly ISessionInformation session;
        private readonly ISheet sheet;

        protected CellValueSelectionHelper(ISessionInformation session, ISheet sheet)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
        }

        /// <summary>
        /// Value is null when the column is missing, no item matches, or the picked node holds no
        /// TItem. Canceled is true only when the picker returns null.
        /// </summary>
        public CellValueSelectionResult<TItem> GetSelectedValue(TColumn column, PlanningCell cell, string name)
        {
            if (column == null)
            {
                return new CellValueSelectionResult<TItem>(null);
            }

            var items = this.GetItemsByName(column, name);
            if (items.IsNullOrEmpty())
            {
                return new CellValueSelectionResult<TItem>(null);
            }

            if (items.HasOnlyOneItem())
            {
                var item = items.First();
                cell.Value = this.GetItemName(item);
                return new CellValueSelectionResult<TItem>(item);
            }

            var hierarchicalList = this.GetTree(column);
            var selectedDimension = this.session.SelectDimension(name, hierarchicalList);

            // Picker dismissed: a stored id of "42" parses to 42, and if GetItemById finds that
            // item the cell shows its name. An empty or non-numeric id clears the cell. A numeric
            // id with no matching item leaves the cell unchanged.
            if (selectedDimension == null)
            {
                var selectedId = this.sheet.GetCellValueId(cell.CellAddress);
                if (!string.IsNullOrEmpty(selectedId) && int.TryParse(selectedId, out var id))
                {
                    var item = this.GetItemById(column, id);
                    if (item != null)
                    {
                        cell.Value = this.GetItemName(item);
                    }
                }
                else
                {
                    cell.Value = null;
                }
                return new CellValueSelectionResult<TItem>(true);
            }

            var theItem = GetTreeItemValue(selectedDimension);
            if (theItem != null)
            {
                cell.Value = this.GetItemName(theItem);
                return new CellValueSelectionResult<TItem>(theItem);
            }

            return new CellValueSelectionResult<TItem>(null);
        }

        protected abstract IEnumerable<TItem> GetItemsByName(TColumn column, string name);

        protected abstract TItem GetItemById(TColumn column, int id);

        protected abstract string GetItemName(TItem item);

        protected abstract BuildTreeResult GetTree(TColumn column);

        /// <summary>
        /// Returns the picked node's Value only when it is a TreeItem&lt;TItem&gt;; any other
        /// payload gives null.
        /// </summary>
        private static TItem GetTreeItemValue(TreeItem treeItem)
        {
            return (treeItem?.Value as TreeItem<TItem>)?.Value;
        }
    }
}
