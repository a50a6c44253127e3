/*
 * Immutable pair of a collection of child tree items, which must not be null, and an integer count
 * supplied by the caller.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
  public class CreateTreeResult
  {
    public CreateTreeResult(Collection<ITreeItem> children, int diffCount)
    {
      Children = Throw.IfNull(children, nameof(children));
      DiffCount = diffCount;
    }

    public Collection<ITreeItem> Children { get; }
    public int DiffCount { get; }
  }
}
