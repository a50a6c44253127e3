/*
 * Chooses the client that runs a coordinate action from the action's result type, and passes along
 * the operation factory and URI display client it was constructed with. Only the URL result type
 * is handled; any other type throws a NotSupportedException.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
  public class CoordinateActionClientFactory : ICoordinateActionClientFactory
  {
    #region Fields
    private readonly ICoordinateOperationFactory _coordinateOperationFactory;
    private readonly IUriDisplayClient _uriDisplayClient;
    #endregion

    #region Constructor.
    public CoordinateActionClientFactory(ICoordinateOperationFactory coordinateOperationFactory, IUriDisplayClient uriDisplayClient)
    {
      _coordinateOperationFactory = coordinateOperationFactory;
      _uriDisplayClient = uriDisplayClient;
    }
    #endregion

    #region Methods
    public ICoordinateActionClient Create(CoordinateAction coordinateAction)
    {
      Throw.IfNull(coordinateAction, nameof(coordinateAction));

      // A new client is built on every call, so no client state carries over between two calls for
      // the same action.
      if (coordinateAction.ResultType == CoordinateActionResultType.Url)
      {
        return new UrlCoordinateActionClient(coordinateAction, _coordinateOperationFactory, _uriDisplayClient);
      }
      else
      {
        throw new NotSupportedException(string.Format("Coordinate action result type '{0}' is not supported.", coordinateAction.ResultType));
      }
    }
    #endregion
  }
}
