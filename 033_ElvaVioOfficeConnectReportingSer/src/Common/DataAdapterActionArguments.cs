using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    using DataAdapterType = ElvaVio.Reporting.DataAdapter.DataAdapter;

    /// <summary>
    /// The adapter and credential that a data adapter action runs with.
    /// </summary>
    public class DataAdapterActionArguments
    {
        public DataAdapterActionArguments(DataAdapterType dataAdapter, ICredential credential)
        {
            DataAdapter = dataAdapter;
            Credential = credential;
        }

        public DataAdapterType DataAdapter { get; }

        public ICredential Credential { get; }
    }
}
