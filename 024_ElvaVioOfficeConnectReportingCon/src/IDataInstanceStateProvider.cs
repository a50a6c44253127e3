using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Defines the current state of a Data Instance.
    /// </summary>
    public interface IDataInstanceStateProvider
    {
        /// <summary>
        /// Gets or sets the current data instance.
        /// </summary>
        DataInstance DataInstance { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not we actually have data.
        /// </summary>
        bool HasData { get; }

        /// <summary>
        /// Removes the current datainstance and associated data.
        /// </summary>
        /// <param name="newInstance">the new instance to set.</param>
        /// <param name="propertyValues">The minimum set of property values required to load data for this instance.</param>
        void SetNewInstance(DataInstance newInstance, IEnumerable<InstancePropertyValueIdentity> propertyValues);
    }
}
