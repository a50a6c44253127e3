/*
 * Builds a ResolvedLabelDefinitionResult by asking the session's data instance for the value of
 * each instance label definition, looked up by its id. The session is checked for null once, in
 * the constructor. It is then read on every Resolve call, so the values come from whatever data
 * instance the session holds at that moment.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using ElvaVio.OfficeConnect.Reporting.Controller;
  using ElvaVio.Reporting.Common;
  using ElvaVio.Reporting.DataAdapter;

  /// <summary>
  /// Instance label definition value resolver.
  /// </summary>
  public class InstanceLabelDefinitionResolver : ILabelDefinitionResolver
  {
    private readonly DataSession session;

    /// <summary>
    /// Initializes a new instance of the <see cref="InstanceLabelDefinitionResolver"/> class.
    /// </summary>
    /// <param name="session">Data session.</param>
    public InstanceLabelDefinitionResolver(DataSession session)
    {
      if (session == null)
      {
        throw new ArgumentNullException("session");
      }

      this.session = session;
    }

    /// <inheritdoc />
    public ResolvedLabelDefinitionResult Resolve(IEnumerable<LabelDefinition> labelDefinitions)
    {
      if (labelDefinitions == null)
      {
        throw new ArgumentNullException("labelDefinitions");
      }

      var resolvedLabelDefinitions = new ResolvedLabelDefinitionResult();

      // OfType skips definitions that are not InstanceLabelDefinition, so a list with only other
      // kinds gives an empty result rather than an error.
      foreach (var labelDefinition in labelDefinitions.OfType<InstanceLabelDefinition>())
      {
        if (labelDefinition != null)
        {
          resolvedLabelDefinitions.AddLabelDefinitionValue(labelDefinition, this.session.DataInstance.GetLabelValue(labelDefinition.Id));
        }
      }

      return resolvedLabelDefinitions;
    }
  }
}
