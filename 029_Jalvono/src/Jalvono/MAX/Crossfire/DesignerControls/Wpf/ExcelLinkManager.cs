/*
 * Acts on crossfire link tree items: one method applies a range item to the design template, and
 * the other re-adds the root's link to refresh its source, reporting the result in a message box.
 * MyPresenter must be set before either method is used.
 */
using ElvaVio.OfficeConnect.Windows;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.Wpf.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
using System;
using System.Globalization;
using Jalvono.MAX.Crossfire.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf
{
  public class ExcelLinkManager : IExcelLinkManager
  {
    public ILinkCreatorPresenter MyPresenter { get; set; } = null;

    public void ApplyDataToSelection(CrossfireLinkTreeItem item, CrossfireLinkTreeItem root)
    {
      if (root == null)
        return;
      if (item == null)
        return;

      if (item.MyType != CrossfireLinkTreeItem.NodeType.Range)
        return;

      // While detail tagging paragraphs are shown, cell-level ranges go straight into the
      // template. Other ranges are applied by name through the presenter with the root's header
      // and password, without drag-drop.
      if (DocumentData.MyDesignTemplate.IsShowingDetailTaggingParagraph
          && item.MyRangeInfo.IsCellLevel == true)
      {
        DocumentData.MyDesignTemplate.ApplyCrossfireLinkTreeItem(item);
        return;
      }

      MyPresenter.ApplyRangeName(root.MyHeader, item.MyRangeInfo,
                                 dragDrop: false, CrossfireLinkingDragDropPath.None,
                                 root.MyPassword, false);
    }

    public void RefreshSourceForSelectedItem(CrossfireLinkTreeItem root)
    {
      if(root == null)
        throw new ArgumentNullException("root");

      // On failure the presenter's message is shown and the success message is skipped.
      if (!MyPresenter.TryAddLink(root.MyHeader, out var exceptionMessage))
      {
          ApplicationMessageBox.Show(exceptionMessage);
          return;
      }

      ApplicationMessageBox.Show(string.Format(CultureInfo.CurrentCulture, Strings.LinkRefreshSuccessfulMessage, root.MyHeader.ObjectName));
    }
  }
}
