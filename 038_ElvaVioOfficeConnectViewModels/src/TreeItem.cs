/*
 * A node of a WPF view-model tree: it takes its name and value from ViewItem<object> and keeps
 * explicit Parent, Children and sibling links. It raises change notifications for expansion,
 * selection, visibility and checked state. Navigation helpers walk those links in pre-order
 * without the UI. A single static suppression switches notifications off for all nodes at once
 * during bulk builds. Selection changes are reported to an ITreeItemContainer set on the node or
 * inherited once from its parent, and CleanUp breaks the references between nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.ViewModels
{
    [SuppressMessage(
        "Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Didn't introduce the violation, but fixing it would introduce too much complexity.")]
    public class TreeItem : ViewItem<object>, INotifyPropertyChanged
    {
        #region Fields
        
        // This static instance of the Supppression, mandates that the supression is
        // reset on the instance for use. (ie when calling the method, always call resume
        // after executing suspend so that all instances get notifications.
        // Use it with CAUTION.
        private static readonly Suppression supressNotification = new Suppression();

        private ITreeItemContainer container;
        private bool isExpanded = true;
        private bool isSelected;

        private bool isVisible = true;

        /// <summary>
        /// Records that the parent lookup already ran, so a container assigned to the parent
        /// afterwards is not seen here unless set on this item directly.
        /// </summary>
        private bool triedFindParent;

        private bool isChecked;

        /// <summary>
        /// The last view handed out by VisibleChildren; CleanUp uses its Dispatcher.
        /// </summary>
        private CollectionView visibleChildren;

        #endregion

        #region Constructors and Destructors

        public TreeItem(string name)
            : base(name)
        {
        }

        public TreeItem(string name, object value, int index)
            : this(name, value)
        {
            this.Index = index;
        }

        /// <summary>
        /// Constructors taking a parent store only the link and throw on null; they do not add the
        /// item to parent.Children, which callers such as TreeHelper do themselves.
        /// </summary>
        public TreeItem(string name, TreeItem parent)
            : this(name)
        {
            this.Parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        public TreeItem(string name, object value)
            : base(name, value)
        {
        }

        public TreeItem(string name, object value, TreeItem parent)
            : this(name, value)
        {
            this.Parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        // ReSharper disable once TooManyArguments
        public TreeItem(string name, object value, int index, TreeItem parent)
            : this(name, value, index)
        {
            this.Parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        public TreeItem(ViewItem<object> other, TreeItem parent)
            : base(other)
        {
            this.Parent = Throw.IfNull(parent, nameof(parent));
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        public CollectionView VisibleChildren
        {
            get
            {
                // Each read builds a fresh ListCollectionView over Children that re-filters live
                // whenever a child's IsVisible changes, so every read returns a separate view.
                this.visibleChildren = new ListCollectionView(this.Children) { LiveFilteringProperties = { nameof(TreeItem.IsVisible) }, IsLiveFiltering = true, Filter = item => ((item as TreeItem)?.IsVisible ?? false) };
                // HasVisibleChildren is refreshed only here, on reading the view, and raises no
                // change notification.
                this.HasVisibleChildren = this.visibleChildren.Count > 0;

                return this.visibleChildren;
            }
        }

        public ObservableCollection<TreeItem> Children { get; } = new ObservableCollection<TreeItem>();

        public TreeItem Parent { get; private set; }

        public TreeItem PreviousSibling { get; set; }

        public TreeItem NextSibling { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Counts all children, visible or not.
        /// </summary>
        public bool HasChildren => this.Children.Count > 0;

        public bool HasVisibleChildren { get; private set; }

        public ITreeItemContainer Container
        {
            get
            {
                // Reading the parent's Container may in turn ask its own parent, so the lookup
                // climbs to the nearest ancestor that has one; a null result is cached through
                // triedFindParent.
                if (this.container == null && !this.triedFindParent)
                {
                    // If the container is not set, then ask the parent for one.
                    this.container = this.Parent?.Container;

                    this.triedFindParent = true;
                }

                return this.container;
            }

            set
            {
                this.container = value;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.OnPropertyChanged(nameof(this.IsExpanded));
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;

                    this.OnPropertyChanged(nameof(this.IsSelected));
                    // The container is informed after the property notification, and even while
                    // notifications are suppressed.
                    if (this.isSelected)
                    {
                        this.Container?.SetSelectedItem(this);
                    }
                    else
                    {
                        this.Container?.ClearSelectedItem();
                    }
                }
            }
        }

        public bool IsSelectable { get; set; } = true;

        public bool IsHighlightable { get; set; } = true;

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                if (this.isVisible != value)
                {
                    this.isVisible = value;
                    this.OnPropertyChanged(nameof(this.IsVisible));
                }
            }
        }

        public bool IsSelectableGroup { get; set; }

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                if (this.isChecked != value)
                {
                    this.isChecked = value;
                    this.OnPropertyChanged(nameof(this.IsChecked));
                }
            }
        }

        public bool AllowOnlySingleSelection { get; set; }

        public bool CanBeDeleted { get; set; }

        #endregion

        #region Executed

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Skipped while the static suppression is active, when nobody listens, or when the
            // name is empty.
            if (supressNotification.IsSuppressed || this.PropertyChanged == null ||
                string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Public Methods and Operators

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Returns the next node in pre-order over expanded nodes: the first child if expanded and
        /// non-empty, else the next sibling, else the next sibling of the nearest ancestor that has
        /// one; null past the last node. IsVisible and IsSelectable are not consulted.
        /// </summary>
        public TreeItem GetNextSelectableItem()
        {
            // get next sibling or go to the older sibling of you decestors
            if (this.Children.Count > 0 && this.IsExpanded)
            {
                return this.Children[0];
            }

            if (this.NextSibling != null)
            {
                return this.NextSibling;
            }

            for (var parent = this.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.NextSibling != null)
                {
                    return parent.NextSibling;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the node just before this one in that order. A collapsed or childless previous
        /// sibling is the answer; otherwise the walk moves forward from inside that sibling until
        /// it reaches this item and returns the node seen just before. Example: P expanded with
        /// children A and B, this being P's next sibling Q: the walk visits A, B, then Q, so B is
        /// returned. With no previous sibling the parent is returned, null for a root.
        /// </summary>
        public TreeItem GetPreviousSelectableItem()
        {
            if (this.PreviousSibling != null)
            {
                if (!this.PreviousSibling.IsExpanded || this.PreviousSibling.Children.Count == 0)
                {
                    return this.PreviousSibling;
                }

                TreeItem current = this.PreviousSibling.GetNextSelectableItem();
                TreeItem old = current;

                while (current != null)
                {
                    current = current.GetNextSelectableItem();
                    if (current == this)
                    {
                        break;
                    }

                    old = current;
                }

                // If the walk ran off the end without meeting this item, null is returned.
                if (current != null)
                {
                    return old;
                }

                return null;
            }

            return this.Parent;
        }

        #endregion

        /// <summary>
        /// TreeHelper.BuildTreeIterative calls this before building and resumes in its finally.
        /// </summary>
        public static void SuspendNotification()
        {
            supressNotification.Suppress();
        }
        public static void ResumeNotification()
        {
            supressNotification.Resume();
        }

        /// <summary>
        /// Clean up routine to remove references to other items and instance instances. 
        /// Tree items reference one another, clean up allows the garbage collector to
        /// quickly release memory for tree items that are no longer referenced.
        /// </summary>
        public void CleanUp()
        {
            // Children are cleaned on the calling thread unless a collection view exists; then the
            // work is sent synchronously to that view's Dispatcher, since the view observes
            // Children.
            if (this.visibleChildren == null)
            {
                TreeItemExtensions.CleanUp(this.Children);
            }
            else
            {
                visibleChildren.Dispatcher.Invoke(() => TreeItemExtensions.CleanUp(this.Children));
            }
            this.Parent = null;
            this.PreviousSibling = null;
            this.NextSibling = null;
            this.Value = null;
        }
    }

    public static class TreeItemExtensions
    {
        /// <summary>
        /// Recursively cleans each item and its subtree, then empties the collection; a null
        /// collection throws.
        /// </summary>
        public static void CleanUp(this ICollection<TreeItem> treeItems)
        {
            Throw.IfNull(treeItems, nameof(treeItems));

            foreach (var treeItem in treeItems)
            {
                treeItem.CleanUp();
            }

            treeItems.Clear();
        }
    }
}
