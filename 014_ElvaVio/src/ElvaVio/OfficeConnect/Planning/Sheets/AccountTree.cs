/*
 * Keeps a sheet's account rows as a tree of first-child/next-sibling linked nodes under a HEAD
 * node. It also keeps two lookup indexes: one by 1-based row index and one by account id. Every
 * insert or delete first relinks the nodes, then clears the indexes and calls rebuildIndex. That
 * method walks the tree again and gives each row its index and its sheet row number. Lookups and
 * traversals read those indexes and links, so they are only current after a rebuild.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.Connection;
using SheetBeans;
using System.Text;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    #region class AccountTree

    /// <summary>
    /// Only members marked JsonProperty are serialized, so the head, count and both indexes travel
    /// with the tree but the grid does not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AccountTree
    {
        [JsonProperty] AccountTreeNode m_head = null;
        /// <summary>
        /// Not serialized: after the parameterless constructor it stays null until set, and the
        /// node constructor reads grid.InputAccountId, so inserts need it set first.
        /// </summary>
        SheetBean _grid;
        /// <summary>
        /// Counts rows excluding the head; 0 means not yet counted. Insert and delete reset it.
        /// </summary>
        [JsonProperty] int _count = 0; 
        public SheetBean grid
        {
            get { return _grid; }
            set { _grid = value; }
        }
        public AccountTreeNode head
        {
            get { return m_head; }
            set { m_head = value; }
        }

        public int count
        {
            get
            {
                // A tree with no rows recounts on every call because its count stays 0; the walk
                // skips the head.
                if (_count == 0)
                {
                    this.traverseInOrder((AccountTreeNode n, int l) =>
                    {
                        _count++;
                        return false;
                    }, true);
                }
                return _count;
            }
        }


        /// <summary>
        /// Holds only the nodes under the head after any rebuild, because rebuildIndex starts from
        /// the head's first child.
        /// </summary>
        [JsonProperty] public Dictionary<Int32, AccountTreeNode> rows = new Dictionary<Int32, AccountTreeNode>();

        /// <summary>
        /// Keyed by account id; a later node with the same id replaces the earlier entry.
        /// </summary>
        [JsonProperty] public Dictionary<String, AccountTreeNode> rowsByAid = new Dictionary<String, AccountTreeNode>();

        /// <summary>
        /// Used for deserialization; it builds no head, so head stays null unless the JSON supplies
        /// it.
        /// </summary>
        public AccountTree()
        {
        }

        public AccountTree(SheetBeans.SheetBean grid)
        {
            _grid = grid;
            // createHead registers the head through saveNode under its default index of -1.
            m_head = AccountTreeNode.createHead(this, "HEAD");
            if (!head.head)
            {
                String msg = "Error ctor. AccountTree must be initialized with head node ";
                throw new PlanningClientException(msg);
            }
        }

        /// <summary>
        /// Resetting _count makes the count property walk the tree again on its next read.
        /// </summary>
        private void ClearIndices()
        {
            _count = 0;
            rows.Clear();
            rowsByAid.Clear();
        }

        public void rebuildIndex(int xlFirstRow)
        {
            this.ClearIndices();
            int ndx = 0;
            // The walk visits each node before its children, so indexes follow sheet order. For
            // example, with xlFirstRow 3, the first row gets xlRow 3 and index 1, and the next
            // gets xlRow 4 and index 2.
            AccountTree.traverseInOrder((AccountTreeNode node, int level) =>
            {
                node.xlRow = xlFirstRow + ndx;
                node.index = ++ndx;
                saveNode(node.index, node);
                return false;
            }, m_head.FirstChild, 1);
        }
        public AccountTreeNode InsertTreeNodeLastChild(AccountTreeNode parent, string name, SheetBeans.GridCell[] dataRow, string acctId,
            bool canSplitRowOnModeledSheet, bool? canDeleteSplitRowOnModeledSheet)
        {
           return this.InsertTreeNodeLastChild(parent, name, dataRow, acctId, false, false, canSplitRowOnModeledSheet, canDeleteSplitRowOnModeledSheet);
        }

        /// <summary>
        /// Appends a child under parent, or places it just before the parent's first total row when
        /// beforeTotalRow is set. The returned node carries indexes recomputed by rebuildIndex.
        /// </summary>
        public AccountTreeNode InsertTreeNodeLastChild(AccountTreeNode parent, string name, SheetBeans.GridCell[] dataRow, string acctId,
            bool canAddSplitOnStandardSheet, bool beforeTotalRow, bool canSplitRowOnModeledSheet, bool? canDeleteSplitRowOnModeledSheet = null)
        {
            if (parent == null) // cannot insert, if parent can't be found
            {
                String msg = "Cannnot insert row:" + name;
                throw new ArgumentNullException(msg);
            }

            // Rows start on the sheet row of the current first row, or on row 3 when the tree is
            // empty.
            int xlRow = head.FirstChild == null ? 3 : head.FirstChild.xlRow;

            // Cleared before the node is built because its constructor calls saveNode with
            // parent.index + 1, which would already be taken and would throw.
            ClearIndices();
            // Level, index and xlRow are provisional here; rebuildIndex overwrites index and
            // xlRow.
            AccountTreeNode child = new AccountTreeNode(this, parent, name, parent.level + 1, parent.index + 1, parent.xlRow + 1, parent.xlColumn, dataRow, acctId, false, true, parent.PlanName, canAddSplitOnStandardSheet, canSplitRowOnModeledSheet, canDeleteSplitRowOnModeledSheet) { PlanId=parent.PlanId};

            AccountTreeNode sibling = parent.FirstChild;
            if (sibling == null)
            {
                parent.setFirstChildOk(child);
            }
            else
            {
                // work through the middle
                while (sibling.nexSibling != null)
                {
                    // Stops at the sibling just before the first total, so the new row takes the
                    // total's place and the total follows it.
                    if (beforeTotalRow && sibling.nexSibling.IsTotal)
                    {
                        child.setNextSiblingOk(sibling.nexSibling);
                        break;
                    }
                    sibling = sibling.nexSibling;
                }

                // If no total stopped the loop, sibling is the last child and the new row becomes
                // the end of the chain.
                sibling.setNextSiblingOk(child);
            }
            rebuildIndex(xlRow);
            return child;
        }


 
    // insert is different from ModelSheet/Standard sheet: now we always insert above Total row 
    public AccountTreeNode InsertTreeNodeLastChildAboveTotal(String name, SheetBeans.GridCell[] dataRow, string acctId)
    {
        // Always inserts directly under the head and passes 0 as a provisional sheet row, which
        // the rebuild replaces.
        int xlRow = head.FirstChild == null ? 3 : head.FirstChild.xlRow;
        ClearIndices();
        AccountTreeNode child = new AccountTreeNode(this, head, name, head.level + 1, head.index + 1, 0, head.xlColumn, dataRow, acctId, false, true, head.PlanName,false,false,null) { PlanId= head.PlanId };
        AccountTreeNode sibling = head.FirstChild;
        // A first row whose name contains the total label and which is not a split means the new
        // row must become the head's first child.
        if (sibling == null || (sibling.name.Contains(Strings.TotalRowLabel) && sibling.IsSplit == false))
        {
            child.setNextSiblingOk(sibling);
            head.setFirstChildOk(child);
        }
        else
        {
            // work through the middle
            while (sibling.nexSibling != null && (sibling.nexSibling.name.Contains(Strings.TotalRowLabel) == false || sibling.nexSibling.IsSplit))
            {
                // Skips past split rows even when their names contain the total label, so only a
                // non-split total ends the search.
                sibling = sibling.nexSibling;
            }
            // Linking the child to the total before linking the sibling to the child keeps the
            // rest of the chain attached.
            child.setNextSiblingOk(sibling.nexSibling);
            sibling.setNextSiblingOk(child);
        }
        rebuildIndex(xlRow);
        return child;
    }
        /// <summary>
        /// Returns null when the id is blank, the tree is empty, or no node has that id.
        /// </summary>
        public AccountTreeNode deleteNodeByAccountId(String aid)
        {
            AccountTreeNode deletedNode = null;
            if (!String.IsNullOrWhiteSpace(aid) && head.FirstChild != null)
            {
                AccountTreeNode child = lookupNodeByAid(aid);
                deletedNode = deleteNode(child);
            }
            return deletedNode;
        }

        /// <summary>
        /// Unlinks a node, along with its whole subtree, from its parent's child chain and returns
        /// the parent. It returns null and changes nothing for a null node or an empty tree.
        /// </summary>
        public AccountTreeNode deleteNode(AccountTreeNode deletedNode)
        {
            AccountTreeNode parent = null;
            if (deletedNode != null && head.FirstChild != null)
            {
                // this is just used to compute the indexes to patch,can be anywhere
                int xlRow = head.FirstChild.xlRow;

                // The first sheet row is read before unlinking because the node being removed may
                // be the head's first child.
                parent = deletedNode.parent;
                // we need to handle the first child deletion 
                if (parent.FirstChild == deletedNode)
                {
                    // If the deleted node was an only child, the parent ends up with no children.
                    parent.setFirstChildOk(deletedNode.nexSibling);  // Next sibling here may even be a null
                }
                else
                {
                    AccountTreeNode sibling = parent.FirstChild;
                    // Walks the parent's chain to find the sibling just before the deleted node.
                    while (sibling != null && sibling.nexSibling != deletedNode)
                    {
                        sibling = sibling.nexSibling;
                    }
                    if (sibling != null)
                    {
                        sibling.setNextSiblingOk(deletedNode.nexSibling);
                    }
                    else
                    {
                        // Reached when the node is not in its parent's child chain.
                        throw new PlanningClientException("Unable to Delete Row");
                    }
                }
                this.rebuildIndex(xlRow);
            }
            return parent;
        }
        /// <summary>
        /// Throws if the index is already stored, which is why callers clear the indexes before
        /// adding nodes. Nodes with a null account id go into rows only.
        /// </summary>
        public void saveNode(int index, AccountTreeNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (rows.ContainsKey(index))
            {
                string msg = "AccountTree:  node id[" + index.ToString(CultureInfo.InvariantCulture) + "] already stored in Dictionary"; // programmer error, if this is seen, this node already exists in the tree
                throw new ArgumentException(msg, "index");
            }

            rows.Add(index, node);
            if (node.acctId != null)
            {
                rowsByAid[node.acctId] = node;
            }
        }

        /// <summary>
        /// Removes one entry from both indexes without touching the tree links. It throws when the
        /// index is unknown.
        /// </summary>
        public void deleteNode(int index)
        {
            if (!rows.ContainsKey(index))
            {
                string msg = "AccountTree:  node id[" + index.ToString(CultureInfo.InvariantCulture) + "] not found in Dictionary"; // programmer error, if this is seen, this node does not exist in the tree
                throw new ArgumentException(msg, "index");
            }

            AccountTreeNode removedNode = null;
            rows.TryGetValue(index, out removedNode);
            rows.Remove(index);
            if (removedNode.acctId != null)
            {
                rowsByAid.Remove(removedNode.acctId);
            }
        }

        /// <summary>
        /// Returns null for an unknown index.
        /// </summary>
        public AccountTreeNode lookupNode(int index)
        {
            AccountTreeNode retVal = null;
            rows.TryGetValue(index, out retVal);
            return retVal;
        }

        /// <summary>
        /// Returns null for an unknown id. A null aid makes the dictionary throw.
        /// </summary>
        public AccountTreeNode lookupNodeByAid(string aid)
        {
            AccountTreeNode retVal = null;
            rowsByAid.TryGetValue(aid, out retVal);
            return retVal;
        }

        /// <summary>
        /// Does an in-order traversal from the given node to find all descendants of the given node.
        /// </summary>
        /// <param name="aid">AccountId for the given node.</param>
        /// <returns>List of all descendants</returns>
        public List<AccountTreeNode> descendantsInOrder(string aid)
        {
            AccountTreeNode currentNode = lookupNodeByAid(aid);
            List<AccountTreeNode> dio = new List<AccountTreeNode>();

            // The walk starts at the first child and follows its siblings, so the list holds every
            // child and grandchild of the node but not the node itself.
            if (currentNode != null && currentNode.FirstChild != null)
            {
                AccountTree.traverseInOrder((AccountTreeNode node, int level) =>
                {
                    dio.Add(node);
                    return false;
                }, currentNode.FirstChild, currentNode.FirstChild.level);
            }

            return dio;
        }


        public List<AccountTreeNode> descendantsInOrder()
        {
            List<AccountTreeNode> dio = new List<AccountTreeNode>();

            // Starts at the head, so the head is the first item in the list.
            AccountTree.traverseInOrder((AccountTreeNode node, int level) =>
            {
                dio.Add(node);
                return false;
            }, head, head.level);
            return dio;
        }

        /// <summary>
        /// Calls func on a node, then on its children, then moves to the next sibling. A true from
        /// func stops the whole walk, and the stop passes up through every recursive call.
        /// </summary>
        private static bool traverseInOrder(Func<AccountTreeNode, int, bool> func, AccountTreeNode node, int level)
        {
            AccountTreeNode current = node;
            bool abort = false;
            while (current != null && !abort)
            {
                abort = func(current, level);
                if (!abort && current.FirstChild != null)
                {
                    abort = traverseInOrder(func, current.FirstChild, level + 1);
                }
                current = current.nexSibling;
            }
            return abort;
        }

        /// <summary>
        /// Post-order over sibling chains: every child chain is handled before the chain that holds
        /// its parent, and func gets each chain's first node, last node and level once. For
        /// example, if the head has children A and B and A has A1 and A2, the calls are (A1, A2,
        /// 2), (A, B, 1), (head, head, 0).
        /// </summary>
        private static void traverseDepthFirst(Action<AccountTreeNode, AccountTreeNode, int> func, AccountTreeNode first, int level)
        {
            AccountTreeNode current = first;
            AccountTreeNode last = first;
            while (current != null)
            {
                if (current.FirstChild != null)
                {
                    traverseDepthFirst(func, current.FirstChild, level + 1);
                }
                last = current;
                current = current.nexSibling;
            }
            func(first, last, level);
        }

        public void traverseInOrder(Func<AccountTreeNode, int, bool> func, bool noHead = false)
        {
            ElvaVio.Common.Throw.IfNull(func, nameof(func));
            // Levels start at 0 in both modes, so with noHead the head's children are reported at
            // level 0.
            traverseInOrder(func, noHead ? m_head.FirstChild : m_head, 0);
        }

        public void traverseDepthFirst(Action<AccountTreeNode, AccountTreeNode, int> func, bool noHead = false)
        {
            if (func == null)
            {
                throw new ArgumentNullException("func");
            }
            traverseDepthFirst(func, noHead ? m_head.FirstChild : m_head, 0);
        }

        /// <summary>
        /// Checks only the direct children of parent. It returns null when parent is null or no
        /// child matches.
        /// </summary>
        public static AccountTreeNode findFirstChildById(AccountTreeNode parent, string childId)
        {
            AccountTreeNode retVal = parent == null ? null : parent.FirstChild;
            while (retVal != null)
            {
                if (retVal.acctId == childId)
                {
                    break;
                }
                retVal = retVal.nexSibling;
            }
            return retVal;
        }

        public static AccountTreeNode findTotalRow(AccountTreeNode row)
        {
            AccountTreeNode total = null;
            if (row != null)
            {
                // Stops at the first total whose stored level is exactly one below the row. It
                // searches only the row's own descendants and returns null if none exists.
                traverseInOrder((AccountTreeNode r, int l) =>
                {
                    bool retVal = false;
                    // Finds the first total exactly one level below the row, searching only the
                    // row's own descendants.
                    if (r.IsTotal && ((row.level + 1) == r.level))
                    {
                        total = r;
                        retVal = true;
                    }
                    return retVal;
                }, row.FirstChild, row.level + 1);
            }

            return total;
        }

        /// <summary>
        /// Retrieves anode's total row, which is found as the first Account ID that matches "T_" + account ID of original node
        /// </summary>
        /// <param name="row">Node to find a total for</param>
        /// <returns>Node representing this node's total row</returns>
        public AccountTreeNode findTotalRowCubeSheet(AccountTreeNode row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // A row with acctId A100 looks up T_A100 in the account index, so the result depends
            // on the index being current.
            return lookupNodeByAid("T_" + row.acctId);
        }

        /// <summary>
        /// Lists one line per node, head included, in traversal order after an optional title line.
        /// </summary>
        public string printTree(String title = null)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrWhiteSpace(title))
            {
                sb.Append(title).AppendLine();
            }
            this.traverseInOrder((AccountTreeNode node, int l) =>
            {
                sb.AppendLine(node.ToString());
                return false;
            });
            return sb.ToString();
        }
    }
    #endregion class AccountTree
}
