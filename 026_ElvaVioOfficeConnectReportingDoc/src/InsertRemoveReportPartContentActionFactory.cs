using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
  /// <summary>
  /// Represents an action factory for an operation which can insert and/or remove report parts.
  /// </summary>
  /// <remarks>
  /// Report parts can be inserted or removed in any particular order (similar to other operations
  /// like copy or cut/remove which can be intermingled in a single "clipboard" operation).
  /// More than one report part insertion or removal can be addded to a single operation.
  /// </remarks>
  public class InsertRemoveReportPartContentActionFactory : ActionFactory
  {
    /// <summary>
    /// The factory is always reversible, so CreateAction returns the same kind of object as the
    /// reversible path.
    /// </summary>
    private readonly DocumentManager documentManager;
    private readonly Document document;
    /// <summary>
    /// Inserts and removes are kept in separate lists, so the order between an insert and a remove
    /// is not recorded; only order within each list is kept.
    /// </summary>
    private readonly List<RemoveReportPartContentAction> removeOperations = new List<RemoveReportPartContentAction>();
    private readonly List<InsertReportPartContentAction> insertOperations = new List<InsertReportPartContentAction>();

    public InsertRemoveReportPartContentActionFactory(DocumentManager documentManager, Document document)
    {
      this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
      this.document = document ?? throw new ArgumentNullException(nameof(document));
    }

    public override bool IsActionReversible => true;

    /// <summary>
    /// Creates the insert/remove action.
    /// </summary>
    protected override ReversibleAction CreateReversibleActionInternal()
    {
      // The action receives the factory's own lists, so operations added after this call may still
      // be seen by an action created earlier.
      return new InsertDeleteReportPartContentAction(documentManager, document, insertOperations, removeOperations);
    }

    public override IAction CreateAction()
    {
      return CreateReversibleActionInternal();
    }

    public void Remove(Sheet sheet, Location location)
    {
      Remove(sheet, new[] { location });
    }

    public void Remove(Sheet sheet, IEnumerable<Location> locations)
    {
      if (sheet is null)
      {
        throw new ArgumentNullException(nameof(sheet));
      }

      if (locations is null)
      {
        throw new ArgumentNullException(nameof(locations));
      }

      // One remove action is queued per location; an empty sequence adds nothing, and a duplicate
      // location is queued twice.
      foreach (Location location in locations)
      {
        removeOperations.Add(new RemoveReportPartContentAction(sheet, location));
      }
    }

    public void Insert(Sheet sheet, Location location, IReportPartContent content)
    {
      Insert(sheet, new[] { location }, content);
    }

    public void Insert(Sheet sheet, IEnumerable<Location> locations, IReportPartContent content)
    {
      if (sheet is null)
      {
        throw new ArgumentNullException(nameof(sheet));
      }

      if (locations is null)
      {
        throw new ArgumentNullException(nameof(locations));
      }

      if (content is null)
      {
        throw new ArgumentNullException(nameof(content));
      }

      // The same content instance is shared by every location's insert action; an empty sequence
      // adds nothing.
      foreach (Location location in locations)
      {
        insertOperations.Add(new InsertReportPartContentAction(content, sheet, location));
      }
    }
  }
}
