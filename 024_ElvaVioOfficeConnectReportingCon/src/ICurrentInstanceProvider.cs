using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Accesses "current" instance.
    /// </summary>
    public interface ICurrentInstanceProvider
    {
        /// <summary>
        /// Gets the data instance.
        /// </summary>
        /// <value>
        /// The current data instance.
        /// </value>
        DataInstance CurrentInstance { get; }
    }
}
