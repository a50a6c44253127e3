namespace ElvaVio.OfficeConnect.Reporting.Controller
{
  /// <summary>
  ///  Base class representing information on operating, or queued to operate, on a report coordinate.
  /// </summary>
  public abstract class CriteriaOperationInfo
  {
    /// <summary>
    /// Gets a value indicating whether this instance requires changes.
    /// </summary>
    public bool RequiresChanges { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is operation required.
    /// </summary>
    public bool IsOperationRequired { get; }

    /// <summary>
    /// A subclass can report an operation as required without needing changes; UpdateCriteria then
    /// skips cloning for that operation.
    /// </summary>
    protected CriteriaOperationInfo(bool requiresChanges, bool isOperationRequired)
    {
        RequiresChanges = requiresChanges;
        IsOperationRequired = isOperationRequired;
    }
  }
}
