/*
 * Tracks one drag in progress. BeginDragDrop stores the payload and command description and
 * records the first selected template region as the target. StopDragDrop clears only the payload,
 * which is what IsDragging checks.
 */
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Client.DocumentInterface.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
  public class DragDrop
  {
    private TemplateRegion targetRange = null;

    public object Data { get; private set; }

    public bool IsDragging
    {
      get { return Data != null; }
    }

    ~DragDrop()
    {
      if (targetRange != null)
        targetRange = null;
    }

    public void BeginDragDrop(object data, string commandDesc)
    {
      Data = data;
      CommandDescType = commandDesc;

      // With no selected regions (null or empty array), the target is cleared rather than left
      // over from an earlier drag.
      TemplateRegion[] templateRegionCollection = DocumentData.MyDesignTemplate.GetSelectedRegions();

      if (templateRegionCollection == null || templateRegionCollection.Length == 0)
      {
        targetRange = null;
        return;
      }
      targetRange = templateRegionCollection[0];
    }

    public void StopDragDrop()
    {
      Data = null;
    }

    public string CommandDescType { get; private set; } = string.Empty;
  }
}
