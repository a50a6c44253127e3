using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary> A Data Cache for session based data. </summary>
    public interface IInstanceDataCache
    {
        /// <summary>
        /// Removes stored instance data that is not in the validInstances parameter.
        /// </summary>
		/// <param name="validInstances">Collection of valid instances</param>
        void RetainValidInstanceData(IEnumerable<DataInstance> validInstances);
    }
}
