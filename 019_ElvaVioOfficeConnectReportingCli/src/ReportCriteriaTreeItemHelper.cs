/*
 * Builds the tree shown when reviewing a report criteria. The tree has one root labelled for row
 * or column, one elements node under it, and one leaf per report element. The constructor turns
 * the caller's ordered entity list into a position lookup. GetTreeItems asks ElementInfoHelper for
 * element infos, reorders them with MoveSelectedElementsToTop, and links each node with
 * AddTreeItem. The item counter is instance state, so indexes keep rising across calls on the same
 * helper. The result holds the root list, the leaves whose ids are in the criteria's element set,
 * and all the leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
  /// <summary>
  /// Report criteria used to generate trees for row, columns etc.
  /// </summary>
  internal class ReportCriteriaTreeItemHelper
  {
    private readonly DataSession dataSession;
    private readonly ElementInfoHelper elementInfoHelper;
    private readonly LocationInfoIdentity locationInfoIdentity;
    /// <summary>
    /// Maps each selected entity to its position in the caller's ordering;
    /// MoveSelectedElementsToTop uses it to sort.
    /// </summary>
    private readonly Dictionary<EntityIdentity, int> selectedEntititesIndexLookup;
    /// <summary>
    /// Next value for TreeItem.Index; it is shared by every list AddTreeItem appends to.
    /// </summary>
    private int currentItemIndex;

    private string RowColumnNodeText
    {
      get
      {
        // Gives the root label; any identity other than the row or column identity, including one
        // that is not an Identity at all, yields null.
        var identity = locationInfoIdentity as Identity;
        if (identity != null)
        {
          if (identity == LocationInfo.RowLocationInfoIdentity)
          {
            return OfficeConnect.Reporting.Common.Strings.ReviewRowNodeName;
          }

          if (identity == LocationInfo.ColumnLocationInfoIdentity)
          {
            return OfficeConnect.Reporting.Common.Strings.ReviewColumnNodeName;
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportCriteriaTreeItemHelper"/> class.
    /// </summary>
    /// <param name="session">The data session.</param>
    /// <param name="reportElementResultProvider">The report element result provider.</param>
    /// <param name="reportDate">The report date.</param>
    /// <param name="locationInfoIdentity">The location info identity.</param>
    /// <param name="orderedSelectedEntities">The ordered selected entities.</param>
    public ReportCriteriaTreeItemHelper(DataSession session, IReportElementResultProvider reportElementResultProvider,
      DateTime reportDate, LocationInfoIdentity locationInfoIdentity,
      IEnumerable<EntityIdentity> orderedSelectedEntities)
    {
      dataSession = session ?? throw new ArgumentNullException(nameof(session));
      if (reportElementResultProvider == null)
      {
        throw new ArgumentNullException(nameof(reportElementResultProvider));
      }

      if (orderedSelectedEntities == null)
      {
        throw new ArgumentNullException(nameof(orderedSelectedEntities));
      }

      // Pairs each entity with its position, so [B, A] gives B→0 and A→1; a repeated entity makes
      // ToDictionary throw ArgumentException.
      this.selectedEntititesIndexLookup = orderedSelectedEntities.Select((item, index) => new { item, index })
        .ToDictionary(k => k.item, v => v.index);
      this.locationInfoIdentity = locationInfoIdentity ?? throw new ArgumentNullException(nameof(locationInfoIdentity));
      // Created only after every argument has passed its null check.
      this.elementInfoHelper = new ElementInfoHelper(dataSession, reportElementResultProvider, reportDate);
    }

    /// <summary>
    /// Gets report criteria tree items
    /// </summary>
    /// <param name="criteria">The criteria.</param>
    /// <returns>ReportCriteriaTreeResult</returns>
    public ReportCriteriaTreeResult GetTreeItems(ReportCriteria criteria)
    {
      if (criteria == null)
      {
        throw new ArgumentNullException(nameof(criteria));
      }

      var elementset = criteria.GetElementSet(dataSession.DataInstance);
      // These are the ids the criteria currently includes; they decide SelectedItems, separately
      // from the constructor's ordering.
      var selectedSliceIds = new HashSet<ReportElementIdentity>(elementset.ElementIdentities());

      List<TreeItem> tierItems = new List<TreeItem>();
      List<TreeItem> selectedItems = new List<TreeItem>();

      // Neither structural node can be highlighted; only the element leaves carry an element id.
      var rowColumnNode = new TreeItem(RowColumnNodeText) { IsHighlightable = false };
      AddTreeItem(tierItems, rowColumnNode);
      var elementsNode = new TreeItem(Strings.ReviewElementsNodeName, rowColumnNode) { IsHighlightable = false };
      AddTreeItem(rowColumnNode.Children, elementsNode);

      // update the sort order and selected elements at the top of the list
      foreach (var element in MoveSelectedElementsToTop(elementInfoHelper.GetReportElementsInfo(criteria, true, null, true, false)))
      {
        // The leaf's value is the element id and its parent is the elements node, so selected
        // leaves can be traced back to the criteria.
        var item = new TreeItem(element.Name, element.Id, elementsNode) { Description = element.Description };
        if (selectedSliceIds.Contains(element.Id))
        {
          selectedItems.Add(item);
        }

        AddTreeItem(elementsNode.Children, item);
      }

      return new ReportCriteriaTreeResult(tierItems, selectedItems, elementsNode.Children);
    }

    /// <summary>
    /// Puts elements found in the lookup first, in lookup order, then the others in their original
    /// order; ids [X, Y, Z] with lookup {Z:0, X:1} give Z, X, Y. The input is enumerated twice.
    /// </summary>
    private List<ElementInfo> MoveSelectedElementsToTop(IEnumerable<ElementInfo> elementInfos)
    {
      List<ElementInfo> ok = new List<ElementInfo>();

      // order by the selected entitie index in the lookup
      ok.AddRange(elementInfos.Where(i => selectedEntititesIndexLookup.ContainsKey(i.Id))
        .OrderBy(i => selectedEntititesIndexLookup[i.Id]));

      // add in the remaining slices
      ok.AddRange(elementInfos.Where(i => !selectedEntititesIndexLookup.ContainsKey(i.Id)));

      return ok;
    }

    /// <summary>
    /// Links the child both ways to the current last item of the list before appending it, so
    /// siblings form a doubly linked chain within each list.
    /// </summary>
    private void AddTreeItem(IList<TreeItem> items, TreeItem child)
    {
      if (items.Count > 0)
      {
        var lastSibling = items[items.Count - 1];
        child.PreviousSibling = lastSibling;
        lastSibling.NextSibling = child;
      }

      // Post-increment, so on a fresh helper the root gets 0, the elements node 1 and the leaves
      // 2, 3, and so on.
      child.Index = this.currentItemIndex++;
      items.Add(child);
    }
  }
}
