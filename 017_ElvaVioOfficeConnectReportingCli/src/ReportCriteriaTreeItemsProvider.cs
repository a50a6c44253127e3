using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// A provider of criteria item tree nodes.
    /// </summary>
    public class ReportCriteriaTreeItemsProvider : ReportCriteriaItemsProvider<IdentityTreeItem>
    {
        /// <summary>
        /// Both dependencies are required; a null throws at construction rather than on first use.
        /// </summary>
        public ReportCriteriaTreeItemsProvider(IReportElementAccess reportElementAccess, DataInstance dataInstance)
        {
            ElementAccess = Throw.IfNull(reportElementAccess, nameof(reportElementAccess));
            DataInstance = Throw.IfNull(dataInstance, nameof(dataInstance));
        }

        /// <summary>
        /// <see cref="IReportElementAccess"/> instance used by this instance.
        /// </summary>
        protected override IReportElementAccess ElementAccess { get; }

        /// <summary>
        /// <see cref="DataInstance"/> instance provided to this instance.
        /// </summary>
        protected override DataInstance DataInstance { get; }

        /// <summary>
        /// Creates an <see cref="IdentityTreeItem"/> resource based on its arguments.
        /// </summary>
        /// <param name="elementSet"></param>
        /// <param name="element"></param>
        /// <param name="type"></param>
        /// <param name="identity"></param>
        /// <param name="includeParentTypes"></param>
        /// <param name="treeId"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        protected override IdentityTreeItem CreateElementItem(ReportElementSet elementSet, ReportElement element,
            ReportElementType type, ReportElementIdentity identity, bool includeParentTypes, int treeId, IdentityTreeItem parent = null)
        {
            // The element set decides the Selected flag and the type decides single selection, so
            // neither may be null; element may be null for unknown elements.
            Throw.IfNull(elementSet, nameof(elementSet));
            Throw.IfNull(type, nameof(type));

            var name = element?.Name ?? Strings.UnknownElementName;
            // Without a parent the item is created as a root; with one it is created linked to
            // that parent. Both root branches build the same item.
            var item = parent == null && !includeParentTypes
                ? new IdentityTreeItem(name, treeId, identity)
                : parent != null ? new IdentityTreeItem(name, treeId, parent, identity) : new IdentityTreeItem(name, treeId, identity);

            item.Description = element?.Description;
            item.AllowOnlySingleSelection = type.PreventMultiplePerCoordinate;
            // Element items start collapsed and take their checked state from whether the element
            // set has the identity enabled.
            item.Expanded = false;
            item.Selected = elementSet.IsElementEnabled(identity);
            return item;
        }

        /// <summary>
        /// Creates a new non-selectable tree item container based on a <see cref="IdentityTreeItem"/> item instance.
        /// </summary>
        /// <param name="elementType"></param>
        /// <param name="treeId"></param>
        /// <returns></returns>
        protected override IdentityTreeItem CreateTypeItem(ReportElementType elementType, int treeId)
        {
            var name = Throw.IfNull(elementType, nameof(elementType)).Name;
            // The type item is keyed by the type id, not an element identity, and starts expanded
            // so its elements are visible.
            return new IdentityTreeItem(name, treeId, elementType.Id)
            {
                Expanded = true,
                AllowOnlySingleSelection = elementType.PreventMultiplePerCoordinate
            };
        }

        /// <summary>
        /// Handles the tree parenting sequence for a <see cref="IdentityTreeItem"/> item instance.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        protected override void OnChildCreated(IdentityTreeItem parent, IdentityTreeItem child)
        {
            // A null parent throws; with includeParentTypes a parent item always exists, as one is
            // created for the type when none is found.
            Throw.IfNull(parent, nameof(parent)).Children.Add(child);
            // A parent becomes expandable only once it has at least one child.
            parent.IsExpandable = true;
        }
    }
}
