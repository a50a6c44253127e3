using System;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// An UpdateInstance Event Argument
    /// </summary>
    public class UpdateInstanceEventArgs : EventArgs
    {
        /// <summary>
        /// The instance identity of the instance that was updated.
        /// </summary>
        public Identity InstanceIdentity { get; }

        /// <summary>
        /// Creates a new instance of the event argument.
        /// </summary>
        /// <param name="instanceId">The updated instance identity</param>
        public UpdateInstanceEventArgs(Identity instanceId)
        {
            // The identity is required, and a null identity is rejected before the property is
            // set.
            Throw.IfNull(instanceId, nameof(instanceId));

            InstanceIdentity = instanceId;
        }
    }
}
