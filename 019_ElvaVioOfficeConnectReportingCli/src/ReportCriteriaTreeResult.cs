using System;
using System.Collections.Generic;

using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
  /// <summary>
  /// Container for tree results
  /// </summary>
  internal class ReportCriteriaTreeResult
  {
    /// <summary>
    /// Gets the items.
    /// </summary>
    /// <value>
    /// The items.
    /// </value>
    public IEnumerable<TreeItem> Items { get; }

    /// <summary>
    /// Gets the selected items.
    /// </summary>
    /// <value>
    /// The selected items.
    /// </value>
    public IEnumerable<TreeItem> SelectedItems { get; }

    /// <summary>
    /// Gets the selectable items.
    /// </summary>
    /// <value>
    /// The selectable items.
    /// </value>
    public IEnumerable<TreeItem> SelectableItems { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportCriteriaTreeResult" /> class.
    /// </summary>
    /// <param name="items">The items.</param>
    public ReportCriteriaTreeResult(IEnumerable<TreeItem> items)
    {
      // With this overload SelectedItems and SelectableItems stay null, so callers that use it
      // must not read them.
      this.Items = items;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportCriteriaTreeResult" /> class.
    /// </summary>
    /// <param name="items">The items.</param>
    /// <param name="selectedItems">The selected items.</param>
    /// <param name="selectableItems">The selectable items.</param>
    public ReportCriteriaTreeResult(IEnumerable<TreeItem> items, IEnumerable<TreeItem> selectedItems, IEnumerable<TreeItem> selectableItems)
      : this(items)
    {
      // Only this overload guarantees that both selection lists are non-null.
      this.SelectedItems = selectedItems ?? throw new ArgumentNullException(nameof(selectedItems));
      this.SelectableItems = selectableItems ?? throw new ArgumentNullException(nameof(selectableItems));
    }
  }
}
