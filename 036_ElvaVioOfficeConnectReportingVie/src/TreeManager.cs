/*
 * Builds element trees for report criteria and tracks how a user's selection departs from the
 * selection it started with. GetTree turns ElementTreeOptions into helper options, seeds them with
 * expanded identities from the subclass and the original selection, and hands them to
 * GetTreeInternal. AddSelectedItem and RemoveSelectedItem keep two disjoint change sets against
 * that original set, and AddedItems, RemovedItems and HasSelectedItemsChanged read those sets.
 * Item factories called by the base provider create TreeItems, link children and siblings, and
 * forward each item's PropertyChanged through TreeItemPropertyChanged.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public abstract class TreeManager<T> : ReportCriteriaItemsProvider<TreeItem>, ITreeManager<T>
    {
        /// <summary>
        /// Selection at construction; this class never changes it, and it is the baseline for the
        /// added and removed sets.
        /// </summary>
        private readonly HashSet<ReportElementIdentity> originalSelectedIdentities;
        /// <summary>
        /// Created on the first read of ElementAccess, from a ReportElementResultProvider over the
        /// session given to the constructor.
        /// </summary>
        private readonly Lazy<IReportElementAccess> elementAccess;
        private readonly DataSession dataSession;

        protected abstract TreeResultInfo<T> GetTreeInternal(ElementTreeHelperOptions elementTreeHelperOptions,
            ElementTreeBuildInfo treeBuildInfo);

        protected abstract IEnumerable<EntityIdentity> GetIdentities(IEnumerable<T> treeItems);

        protected abstract ReportElementIdentity GetElementIdentity(T treeItem);
        
        protected abstract ICriteriaDefinition Definition { get; }

        /// <summary>
        /// Null when Definition is null.
        /// </summary>
        public ReportCriteria Criteria => Definition?.Criteria;

        public event EventHandler<PropertyChangedEventArgs> TreeItemPropertyChanged;

        /// <summary>
        /// True while any change against the original selection is pending; adding back a removed
        /// item or removing an added one empties the sets again.
        /// </summary>
        public bool HasSelectedItemsChanged() => this.addedIdentities.Count > 0 || this.removedIdentities.Count > 0;

        public IEnumerable<ReportElementIdentity> AddedItems => this.addedIdentities;

        public IEnumerable<ReportElementIdentity> RemovedItems => this.removedIdentities;

        protected override IReportElementAccess ElementAccess =>
            this.elementAccess.Value;

        protected override DataInstance DataInstance =>
            this.dataSession.DataInstance;

        /// <summary>
        /// Starts with an empty original selection, so every added item counts as a change and no
        /// removal is ever recorded.
        /// </summary>
        protected TreeManager(DataSession dataSession) :
            this(Array.Empty<ReportElementIdentity>(), dataSession)
        {
        }

        /// <summary>
        /// Identities the user selected that were not in the original set.
        /// </summary>
        private readonly HashSet<ReportElementIdentity> addedIdentities = new HashSet<ReportElementIdentity>();

        /// <summary>
        /// Identities from the original set that the user has deselected.
        /// </summary>
        private readonly HashSet<ReportElementIdentity> removedIdentities = new HashSet<ReportElementIdentity>();

        protected TreeManager(
            IEnumerable<ReportElementIdentity> selectedIdentities,
            DataSession dataSession)
        {
            this.dataSession = Throw.IfNull(dataSession, nameof(dataSession));
            // ToHashSet collapses duplicate identities in the input.
            this.originalSelectedIdentities =
                Throw.IfNull(selectedIdentities, nameof(selectedIdentities)).ToHashSet();

            this.elementAccess = new Lazy<IReportElementAccess>(() =>
                new ReportElementResultProvider(dataSession).ReportElementAccess);
        }

        public TreeResultInfo<T> GetTree(ElementTreeBuildInfo treeBuildInfo,
            ElementTreeOptions<T> treeCreationOptions)
        {
            if (treeBuildInfo is null)
            {
                throw new ArgumentNullException(nameof(treeBuildInfo));
            }

            if (treeCreationOptions is null)
            {
                throw new ArgumentNullException(nameof(treeCreationOptions));
            }

            ElementTreeHelperOptions elementTreeOptions = new ElementTreeHelperOptions
            {
                TreeOptions = treeCreationOptions.TreeOptions,
                SelectionType = treeCreationOptions.SelectionType,
                ExpandRootNodes = treeCreationOptions.ExpandRootNodes,
                PopulateDuplicateItems = treeCreationOptions.PopulateDuplicateItems
            };

            // Tree selection comes from the original set only; pending additions and removals are
            // not passed to the tree.
            elementTreeOptions.AddExpandedNodeIdentities(GetIdentities(treeCreationOptions.ExpandedItems));
            elementTreeOptions.AddSelectedIdentities(this.originalSelectedIdentities);

            return GetTreeInternal(elementTreeOptions, treeBuildInfo);
        }

        public bool AddSelectedItem(T treeItem)
        {
            // For a reference type this rejects null; for a value type T it also rejects the
            // default value.
            if (EqualityComparer<T>.Default.Equals(treeItem, default(T)))
            {
                throw new ArgumentNullException(nameof(treeItem));
            }

            ReportElementIdentity elementIdentity = GetElementIdentity(treeItem);

            // An item without an element identity changes nothing and returns false.
            if (elementIdentity != null)
            {
                // Cancels a pending removal first. With original {A}, RemoveSelectedItem(A) puts A
                // in the removed set and returns true; AddSelectedItem(A) then clears it and
                // returns false, leaving no changes.
                this.removedIdentities.Remove(elementIdentity);

                if (!this.originalSelectedIdentities.Contains(elementIdentity))
                {
                    // Returns false if the identity was already in the added set.
                    return this.addedIdentities.Add(elementIdentity);
                }
            }

            return false;
        }

        public bool RemoveSelectedItem(T treeItem)
        {
            if (EqualityComparer<T>.Default.Equals(treeItem, default(T)))
            {
                throw new ArgumentNullException(nameof(treeItem));
            }

            ReportElementIdentity elementIdentity = GetElementIdentity(treeItem);

            if (elementIdentity != null)
            {
                // Mirrors AddSelectedItem: it drops a pending addition and records a removal only
                // for an originally selected identity.
                this.addedIdentities.Remove(elementIdentity);

                if (this.originalSelectedIdentities.Contains(elementIdentity))
                {
                    return this.removedIdentities.Add(elementIdentity);
                }
            }

            return false;
        }

        public ObservableCollection<TreeItem> GetElementsTree(
            bool includeParentTypes,
            bool includeUnknownElements)
        {
            // Waits synchronously on GetCriteriaItems, so the call blocks until all items are
            // produced.
            IEnumerable<TreeItem> criteriaItems =
                GetCriteriaItems(Criteria, includeParentTypes, includeUnknownElements).GetAwaiter().GetResult();

            return new ObservableCollection<TreeItem>(criteriaItems);
        }

        protected override void OnChildCreated(TreeItem parent, TreeItem child)
        {
            // A null parent throws; the child is appended as given.
            Throw.IfNull(parent, nameof(parent)).Children.Add(child);
        }

        protected override void OnSiblingCreated(TreeItem item, TreeItem previousTreeItem)
        {
            Throw.IfNull(item, nameof(item));

            // The first sibling has no predecessor; each later one is linked both ways to the one
            // before it.
            if (previousTreeItem != null)
            {
                item.PreviousSibling = previousTreeItem;
                previousTreeItem.NextSibling = item;
            }

            previousTreeItem = item;
        }

        protected override TreeItem CreateElementItem(
            ReportElementSet elementSet,
            ReportElement element,
            ReportElementType type,
            ReportElementIdentity identity,
            bool includeParentTypes,
            int treeId,
            TreeItem parent = null)
        {
            Throw.IfNull(elementSet, nameof(elementSet));
            Throw.IfNull(type, nameof(type));

            // A missing element gets a placeholder name and, further down, is the only case marked
            // deletable.
            string elementText = element?.Name ?? Strings.UnknownElementName;

            TreeItem elementItem;
            // Three shapes: with no parent and no type nodes, a top-level item is built from the
            // identity; with a parent, a child item is built from the identity; with type nodes
            // but no parent, the item is built from the element itself.
            if (parent == null && !includeParentTypes)
            {
                elementItem = new TreeItem(elementText, identity, treeId);
            }
            else
            {
                elementItem = (parent != null)
                    ? new TreeItem(elementText, identity, treeId, parent)
                    : new TreeItem(elementText, element, treeId);
            }

            elementItem.Description = element?.Description;
            elementItem.AllowOnlySingleSelection = type.PreventMultiplePerCoordinate;
            elementItem.IsExpanded = false;
            // The checked state reflects whether the element set enables this identity.
            elementItem.IsChecked = elementSet.IsElementEnabled(identity);
            elementItem.CanBeDeleted = element == null;
            // Every element item forwards its property changes through TreeItemPropertyChanged.
            elementItem.PropertyChanged += OnTreeItemPropertyChanged;

            return elementItem;
        }

        protected override TreeItem CreateTypeItem(ReportElementType elementType, int treeId)
        {
            string typeItemText = Throw.IfNull(elementType, nameof(elementType)).Name;
            
            // Type nodes are keyed by the type id, start expanded and cannot be selected; they
            // carry the type's one-per-coordinate rule as AllowOnlySingleSelection.
            var typeItem = new TreeItem(typeItemText, elementType.Id, treeId)
            {
                IsExpanded = true,
                IsSelectable = false,
                AllowOnlySingleSelection = elementType.PreventMultiplePerCoordinate
            };

            typeItem.PropertyChanged += OnTreeItemPropertyChanged;

            return typeItem;
        }

        private void OnTreeItemPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            // The sender stays the changed TreeItem, not this manager.
            this.TreeItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
