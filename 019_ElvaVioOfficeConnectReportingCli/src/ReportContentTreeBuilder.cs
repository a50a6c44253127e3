/*
 * Builds the tree of report content shown for a location: one root per non-empty section, each
 * holding an optional elements node with criteria items, followed by the non-criteria items. Each
 * node gets an index from a running counter that resets on every build, and links to its previous
 * and next siblings. The builder remembers for each section whether its root is expanded and
 * updates that from expansion events. A rebuild therefore reuses the last state, except where a
 * section is forced open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.ViewModels;
using ReportSection = ElvaVio.OfficeConnect.Reporting.Common.ReportSection;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal class ReportContentTreeBuilder
    {
        /// <summary>
        /// Starting expansion state per section; it changes during builds and whenever the user
        /// expands or collapses a root.
        /// </summary>
        private readonly Dictionary<ReportSection, bool> rootItemsExpandedState = new Dictionary<ReportSection, bool>
        {
            {ReportSection.Labels, true},
            {ReportSection.Modules, true},
            {ReportSection.Hierarchies, false},
            {ReportSection.PatternValidation, false},
            {ReportSection.Recurrence, false},
            {ReportSection.Suppress, false},
            {ReportSection.Summary, false},
            {ReportSection.Wizard, true}
        };
        
        /// <summary>
        /// Indices are assigned when a node is attached, so children are numbered before their
        /// parents. For example, a section with one criteria item C and one other item N gives C=0,
        /// elements node=1, N=2, root=3.
        /// </summary>
        private int currentItemIndex;

        public ObservableCollection<TreeItem> CreateTreeItems(IEnumerable<ReportContentSection> reportContentSections, LocationInfoIdentity selectedLocationIdentity)
        {
            selectedLocationIdentity.IfNull(nameof(selectedLocationIdentity));

            var tree = new ObservableCollection<TreeItem>();

            void AddTree(ReportContentSection section) {
                // Sections with no items produce no root at all.
                if (section.AllItems.Any())
                {
                    AddChildItem(tree, CreateSectionTreeItem(section, selectedLocationIdentity));
                }
            }

            // Resetting the counter makes indices start at 0 for each new tree.
            currentItemIndex = 0;
            // Summary is recomputed on every build and is expanded only when the location matches
            // the Modules section.
            rootItemsExpandedState[ReportSection.Summary] = ReportContentSectionsHelper.LocationMatchesContentSection(selectedLocationIdentity, ReportSection.Modules);

            if (reportContentSections != null)
            {
                foreach (var section in reportContentSections)
                {
                    AddTree(section);
                }
            }

            return tree;
        }

        private ReportContentTreeItem CreateSectionTreeItem(ReportContentSection section, LocationInfoIdentity selectedLocationIdentity)
        {
            var rootItem = CreateRootItem(section, selectedLocationIdentity);

            CreateElementsTree(section, rootItem);
            AddTreeItemsFromContentItems(section.NonCriteriaItems, rootItem);

            return rootItem;
        }

        private ReportContentTreeItem CreateRootItem(ReportContentSection reportContentSection, LocationInfoIdentity selectedLocationIdentity)
        {
            var section = reportContentSection.ReportSection;

            // Labels are always opened. Modules, Hierarchies and PatternValidation are forced open
            // when the location matches them and otherwise keep their remembered state, as does
            // every other section.
            switch (section)
            {
                case ReportSection.Labels:
                    rootItemsExpandedState[section] = true;
                    break;
                case ReportSection.Modules:
                case ReportSection.Hierarchies:
                case ReportSection.PatternValidation:
                    if (ReportContentSectionsHelper.LocationMatchesContentSection(selectedLocationIdentity, section))
                    {
                        rootItemsExpandedState[section] = true;
                    }
                    break;
            }
            var rootItem = new ReportContentTreeItem(reportContentSection.Name)
            {
                Section = section,
                IsExpanded = rootItemsExpandedState[section]
            };
            
            if (reportContentSection.IsInHierarchy)
            {
                rootItem.ItemType = ItemType.Hierarchy;
                rootItem.ItemTypeDescription = Strings.HierarchyItemDescription;
            }

            // Only Labels and Wizard roots can be selected as a group.
            if (section == ReportSection.Labels || section == ReportSection.Wizard)
            {
                rootItem.IsSelectableGroup = true;
            }
            
            // Writes each expand or collapse back into the dictionary, so the next build restores
            // it for that section.
            rootItem.PropertyChanged += new PropertyChangedEventHandler(
                (sender, args) =>
                {
                    if (args.PropertyName == nameof(TreeItem.IsExpanded))
                    {
                        rootItemsExpandedState[section] = rootItem.IsExpanded;
                    }
                });

            return rootItem;
        }

        private void CreateElementsTree(ReportContentSection section, ReportContentTreeItem parent)
        {
            // The node is given its parent here but is attached to it only below, if it ends up
            // with children.
            var rootElementsItem = new ReportContentTreeItem(Strings.ReviewElementsNodeName, section.ReportSection, parent)
            {
                Section = section.ReportSection
            };

            AddTreeItemsFromContentItems(section.ReportCriteriaItems, rootElementsItem);
            
            // With no criteria items the elements node is left out, and the root holds only the
            // non-criteria items.
            if (rootElementsItem.Children.Count > 0)
            {
                AddChildItem(parent, rootElementsItem);
            }
        }

        private void AddTreeItemsFromContentItems(IEnumerable<ReportContentItem> contentItems, ReportContentTreeItem parent)
        {
            foreach (var item in contentItems)
            {
                AddChildItem(parent, CreateTreeItem(item, parent));
            }
        }

        private static ReportContentTreeItem CreateTreeItem(ReportContentItem item, ReportContentTreeItem parent)
        {
            // Copies the item's permission and time flags onto the node so the facade can check
            // them, for example CanView.
            return new ReportContentTreeItem(item, parent) {
                CanDelete = item.CanDelete,
                CanFind = item.CanFind,
                CanView = item.CanView,
                CanSwitchTime = item.CanSwitchTime,
                IsAbsoluteTime = item.IsAbsoluteTime,
                IsRelativeTime = item.IsRelativeTime,
                ContentType = item.ContentType,
                Section = item.Section
            };
        }

        private void AddChildItem(TreeItem parent, TreeItem child)
        {
            AddChildItem(parent.Children, child);
        }

        private void AddChildItem(ObservableCollection<TreeItem> items, TreeItem child)
        {
            // A new child is linked both ways to the current last sibling; the first child in a
            // collection gets no links.
            if (items.Count > 0)
            {
                var last = items[items.Count - 1];
                child.PreviousSibling = last;
                last.NextSibling = child;
            }

            child.Index = currentItemIndex++;
            items.Add(child);
        }
    }
}
