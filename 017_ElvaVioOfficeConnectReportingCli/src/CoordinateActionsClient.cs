/*
 * Looks up coordinate actions by identity and hands the checking and running of each one to a
 * client made by the injected factory. The actions are indexed once, at construction, and each
 * CanExecute or Execute call then builds a fresh client for the matched action. An unknown
 * identity is not an error: CanExecute reports false and Execute does nothing.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
  /// <summary>
  /// Client for coordinate actions.
  /// </summary>
  public class CoordinateActionsClient : ICoordinateActionsClient
  {
    #region Fields
    private readonly Dictionary<Identity, CoordinateAction> actions;
    private readonly ICoordinateActionClientFactory coordinateActionClientFactory;
    #endregion Fields

    #region Constructor.
    public CoordinateActionsClient(IEnumerable<CoordinateAction> actions, ICoordinateActionClientFactory coordinateActionClientFactory)
    {
      Throw.IfNull(actions, nameof(actions));

      // ToDictionary throws an ArgumentException if two actions share an identity, so the supplied
      // actions must have distinct identities.
      this.actions = actions.ToDictionary(a => a.Identity);
      this.coordinateActionClientFactory = Throw.IfNull(coordinateActionClientFactory, nameof(coordinateActionClientFactory));
    }
    #endregion Constructor.

    #region Methods
    /// <summary>
    /// Get whether the specified action can be executed.
    /// </summary>
    public async Task<bool> CanExecute(Identity actionId)
    {
      Throw.IfNull(actionId, nameof(actionId));

      CoordinateAction action;
      if (actions.TryGetValue(actionId, out action))
      {
        // The factory throws NotSupportedException for a result type it cannot handle, so a known
        // identity can still fail here.
        return await coordinateActionClientFactory.Create(action).CanExecute().ConfigureAwait(false);
      }

      return false;
    }

    /// <summary>
    /// Execute the specified action.
    /// </summary>
    public async Task Execute(Identity actionId, CancellationToken cancellationToken)
    {
      Throw.IfNull(actionId, nameof(actionId));

      CoordinateAction action;
      if (actions.TryGetValue(actionId, out action))
      {
        await coordinateActionClientFactory.Create(action).Execute(cancellationToken).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Whether the specified action is available (for anyone to execute).
    /// </summary>
    public bool IsActionAvailable(Identity actionId)
    {
      Throw.IfNull(actionId, nameof(actionId));

      // Only membership is checked and no client is created, so an action reported as available
      // may still report that it cannot execute.
      return actions.ContainsKey(actionId);
    }
    #endregion Methods
  }
}
