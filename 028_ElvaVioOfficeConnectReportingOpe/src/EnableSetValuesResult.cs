using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Result type to represent disabling setValues.
    /// </summary>
    public class EnableSetValuesResult
    {
        /// <summary>
        /// Whether or not disabling set values was successful in enabling setValues.
        /// </summary>
        public bool Success
        {
            get;
        }

        /// <summary>
        /// The optional message to include on failure.
        /// </summary>
        public string Message
        {
            get;
        }

        /// <summary>
        /// Built with this constructor, Message stays null.
        /// </summary>
        public EnableSetValuesResult(bool success)
        {
            Success = success;
        }

        /// <summary>
        /// Chains to the single-argument constructor so Success is set in one place.
        /// </summary>
        public EnableSetValuesResult(bool success, string message) : this(success)
        {
            Message = message;
        }
    }
}
