/*
 * Describes a multi-selection tree to UI Automation as a Tree control whose item status lists each
 * selected item as a backslash-joined path of names from its topmost ancestor, with paths
 * separated by a vertical bar.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    public class MultipleSelectionTreeViewAutomationPeer : TreeViewAutomationPeer
    {
        private readonly MultipleSelectionTreeView owner;
        /// <summary>
        /// Separates whole paths in the item status, distinct from the backslash used within one
        /// path.
        /// </summary>
        private readonly string nodeSeperator = new string('│', 1);

        public MultipleSelectionTreeViewAutomationPeer(MultipleSelectionTreeView owner) : base(owner)
        {
            this.owner = owner;
        }


        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Tree;
        }


        protected override string GetItemStatusCore()
        {
            var selectedItems = new List<string>();

            var items = owner?.SelectedItems;
            if (items != null)
            {
                foreach (var item in items)
                {
                    var pathList = new List<string>{item.Name};
                    // Prepends each ancestor's name, so a node "B" under "A" becomes "A\B".
                    for (var parent = item.Parent; parent != null; parent = parent.Parent)
                    {
                        pathList.Insert(0, parent.Name);
                    }
                    selectedItems.Add(String.Join(@"\", pathList));
                }
            }
            // A null owner or an empty selection gives an empty string.
            return String.Join(nodeSeperator, selectedItems);
        }


        protected override string GetClassNameCore()
        {
            return "MultipleSelectionTreeView";
        }
    }
}
