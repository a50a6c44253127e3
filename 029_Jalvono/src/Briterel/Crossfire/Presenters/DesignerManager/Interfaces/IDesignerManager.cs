/*
 * Bundles the designer event router with the designer data provider, so one object gives access to
 * both events and data.
 */
using Briterel.Crossfire.Presenters.Events;

namespace Briterel.Crossfire.Presenters.DesignerManager.Interfaces {
    public interface IDesignerManager {
        IDesignerEventRouter DesignerEventRouter { get; }
        IDesignerDataProvider DesignerDataProvider { get; }
    }
}
