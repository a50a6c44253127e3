/*
 * Shows a modal dialog in which the user checks or unchecks the elements of a report group, and
 * records the changes. GetElementSelection builds the element tree with ReportGroupTreeManager. It
 * wraps the tree in a view model whose validator warns when every element is excluded. A local
 * handler is hooked to tree item property changes before the window opens. While the dialog runs,
 * that handler fills the added and removed lists. After the dialog closes, the lists are returned
 * with the dialog result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
  /// <summary>
  /// Client for getting element selection on different platforms
  /// </summary>
  /// <seealso cref="IReportGroupElementSelectionClient" />
  public class ReportGroupElementSelectionClient : IReportGroupElementSelectionClient
  {
    private readonly string viewTitle;
    private readonly IWindowInfoProvider parentWindowInfoProvider;
    /// <summary>
    /// Passed to the validator so it can show the message about excluding every element.
    /// </summary>
    private readonly IDialogClient dialogClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportGroupElementSelectionClient" /> class.
    /// </summary>
    /// <param name="viewTitle">The view title.</param>
    /// <param name="parentWindowInfoProvider">The parent window information provider.</param>
    /// <param name="dialogClient">The dialog client.</param>
    public ReportGroupElementSelectionClient(string viewTitle, IWindowInfoProvider parentWindowInfoProvider, IDialogClient dialogClient)
    {
      this.viewTitle = viewTitle ?? throw new ArgumentNullException(nameof(viewTitle));
      this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
      this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
    }

    /// <summary>
    /// Gets the element selection.
    /// </summary>
    /// <param name="dataSession">The data session.</param>
    /// <param name="reportGroup">The report group.</param>
    /// <param name="groupName">Name of the group.</param>
    /// <returns>ElementSelectionResult </returns>
    public ElementSelectionResult GetElementSelection(Controller.DataSession dataSession, ReportGroup reportGroup, string groupName)
    {
      // Only reportGroup is checked here; dataSession and groupName go to the tree manager and
      // view model unchecked.
      if (reportGroup == null)
      {
        throw new ArgumentNullException(nameof(reportGroup));
      }

      // Only the first tier is consulted when deciding how a toggled element is recorded.
      ReportGroupTier tier = reportGroup.ReportGroupTiers.FirstOrDefault();
      ReportGroupTreeManager treeManager = new ReportGroupTreeManager(dataSession, reportGroup);
      var treeItems = treeManager.GetElementsTree(false, false);    var validator = new AtLeastOneTreeItemChosenValidator(
        treeItems,
        dialogClient,
        OfficeConnect.Reporting.Windows.Strings.ExcludingAllElementsBreaksGroupMessage,
        false,
        false);
      var viewmodel = new ElementSelectionViewModel(viewTitle, groupName, treeItems, true, validator);
      var addedElements = new List<ReportElementIdentity>();
      var removedElements = new List<ReportElementIdentity>();
      // Reacts only to IsChecked changes; the sender is the toggled tree item and its Value is the
      // element's ReportElementIdentity.
      void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        if (!e.PropertyName.Equals(nameof(TreeItem.IsChecked), StringComparison.Ordinal))
        {
          return;
        }

        var sliceItem = (TreeItem)sender;
        var sliceId = (ReportElementIdentity)sliceItem.Value;

        // For an element already in the tier, each toggle moves its id between the two lists.
        // Checking x gives added [x]; unchecking it then gives removed [x] and added [].
        if (tier.ContainsElement(sliceId))
        {
          if (sliceItem.IsChecked)
          {
            removedElements.Remove(sliceId);
            addedElements.Add(sliceId);
          }
          else
          {
            removedElements.Add(sliceId);
            addedElements.Remove(sliceId);
          }
        }
        else
        {
          // An element not yet in the tier is added straight to the tier with its checked state
          // and appears in neither list.
          tier.AddElement(sliceId, sliceItem.IsChecked);
        }
      }

      // Subscribed before ShowDialog so that toggles made while the modal window is open reach the
      // handler.
      treeManager.TreeItemPropertyChanged += PropertyChangedHandler;
      var selectionWindow = new ElementSelectionWindow(viewmodel);
      // The dialog is owned by the parent window handle; .Value takes for granted that ShowDialog
      // returns a non-null result.
      var result = selectionWindow.ShowDialog(parentWindowInfoProvider.WindowHandle, true).Value;

      return new ElementSelectionResult(result, addedElements, removedElements);
    }
  }
}
