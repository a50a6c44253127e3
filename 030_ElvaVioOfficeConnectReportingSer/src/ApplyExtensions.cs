namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using ElvaVio.Common;
  using ElvaVio.Reporting.DataAdapter;

  /// <summary>
  /// Helpers for the identities selected to be applied to a report.
  /// </summary>
  internal static class ApplyExtensions
  {
    /// <summary>
    /// Only report element identities whose element type can group can become group members.
    /// </summary>
    internal static bool CanApplyAsGroupMember(this Identity entityIdentity)
    {
      var identity = entityIdentity as ReportElementIdentity;
      return identity != null && identity.ElementType.CanGroup;
    }
  }
}
