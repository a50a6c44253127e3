/*
 * Resolves only InstanceLabelDefinition entries, reading each label value from the session's data
 * instance by the definition's id. Other definition types in the input are ignored. The work is
 * synchronous and is returned as an already completed task.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using ElvaVio.Reporting.DataAdapter;
  using ElvaVio.OfficeConnect.Reporting.Controller;

  public class InstanceLabelDefinitionResolver : ILabelDefinitionResolver
  {
    private readonly IInstanceDataAccess session;

    public InstanceLabelDefinitionResolver(IInstanceDataAccess session)
    {
      this.session = session ?? throw new ArgumentNullException(nameof(session));
    }

    public Task<ResolvedLabelDefinitionResult> ResolveAsync(IEnumerable<ElvaVio.Reporting.Common.LabelDefinition> labelDefinitions)
    {
      if (labelDefinitions == null)
      {
        // A null list throws, while an empty list yields an empty result.
        throw new ArgumentNullException(nameof(labelDefinitions));
      }

      var result = new ResolvedLabelDefinitionResult();

      // Resolve InstanceLabelDefinitions
      foreach (InstanceLabelDefinition instanceLabelDefinition in labelDefinitions.OfType<InstanceLabelDefinition>())
      {
        // OfType already drops nulls, so this check never filters anything out.
        if (instanceLabelDefinition != null)
        {
          result.AddLabelDefinitionValue(instanceLabelDefinition, session.DataInstance.GetLabelValue(instanceLabelDefinition.Id));
        }
      }

      return Task.FromResult(result);
    }
  }
}
