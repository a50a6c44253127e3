using System.Collections.ObjectModel;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// The report settings of a document, one entry per data adapter.
    /// </summary>
    public class ReportSettingsCollection : Collection<AdapterReportSettings>, IDeepCloneable<ReportSettingsCollection>
    {
        /// <summary>
        /// Gets the settings of the given adapter; null if the collection has none.
        /// </summary>
        public AdapterReportSettings GetAdapterSettings(int adapterId)
        {
            return this.FirstOrDefault(s => s.AdapterId == adapterId);
        }

        public ReportSettingsCollection DeepClone()
        {
            var clone = new ReportSettingsCollection();
            foreach (var settings in this.Select(s => s.DeepClone()))
            {
                clone.Add(settings);
            }

            return clone;
        }
    }
}
