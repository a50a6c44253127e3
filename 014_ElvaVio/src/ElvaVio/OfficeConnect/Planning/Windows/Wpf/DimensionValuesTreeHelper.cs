using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.OfficeConnect.Planning.Windows.Wpf
{
    /// <summary>
    /// Builds the pick tree for a dimension's values or a plan column's plans. Each node carries
    /// its source as a <see cref="TreeItem{TValue}"/>, which the selection dialog hands back.
    /// </summary>
    public class DimensionValuesTreeHelper
    {
        private readonly TreeHelper treeHelper = new TreeHelper();

        /// <summary>
        /// Builds the tree of the given dimension values and their children, marking the selected
        /// ones.
        /// </summary>
        public BuildTreeResult BuildTree(IEnumerable<DimensionValue> values, IEnumerable<DimensionValue> selectedValues)
        {
            var items = this.CreateItems(values, null, v => v.Code, v => v.Id, v => v.Values);
            var selected = selectedValues?.Select(v => (ITreeItem)new TreeItem<DimensionValue> { Value = v });
            return this.treeHelper.BuildTree(items, selected);
        }

        /// <summary>
        /// Builds the tree of the plans that the column can be assigned to.
        /// </summary>
        public BuildTreeResult BuildTree(AssignablePlan plan)
        {
            var items = this.CreateItems(plan.Plans, null, p => p.Name, p => p.Id, p => p.Plans);
            return this.treeHelper.BuildTree(items);
        }

        private List<ITreeItem> CreateItems<T>(IEnumerable<T> values, TreeItem<T> parent, System.Func<T, string> name, System.Func<T, int> id, System.Func<T, IEnumerable<T>> children)
        {
            var items = new List<ITreeItem>();
            if (values == null)
            {
                return items;
            }

            foreach (T value in values)
            {
                var item = new TreeItem<T>
                {
                    Name = name(value),
                    Id = id(value),
                    ParentId = parent?.Id ?? 0,
                    Parent = parent,
                    Selectable = true,
                    AllowOnlySingleSelection = true,
                    Value = value,
                };

                foreach (var child in this.CreateItems(children(value), item, name, id, children))
                {
                    item.Children.Add(child);
                }

                item.IsExpandable = item.Children.Count > 0;
                items.Add(item);
            }

            return items;
        }
    }
}
