using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;
using System;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// Representation of a designer event subscriber
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IDesignerHandler : IDisposable
    {
        /// <summary>
        /// Registers with the specified designer manager.
        /// </summary>
        /// <param name="designerManager">The designer manager.</param>
        void RegisterWith(IDesignerManager designerManager);

        /// <summary>
        /// Unregister event handler
        /// </summary>
        void Unregister();
    }
}
