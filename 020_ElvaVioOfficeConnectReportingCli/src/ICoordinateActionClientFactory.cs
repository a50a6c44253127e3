/*
 * Builds an ICoordinateActionClient from a given CoordinateAction, so that the action can be
 * checked and run.
 */
#region

using ElvaVio.Reporting.DataAdapter;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ICoordinateActionClientFactory
    {
        ICoordinateActionClient Create(CoordinateAction coordinateAction);
    }
}
