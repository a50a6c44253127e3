/*
 * Pairs a data source name, which must not be empty, with its tree of instance items, which must
 * not be null but may be empty.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class InstanceTreeResult
    {
        public string DataSourceName { get; }

        public IEnumerable<ITreeItem> InstanceTree { get; }

        public InstanceTreeResult(string dataSourceName, IEnumerable<ITreeItem> instanceTree)
        {
            DataSourceName = Throw.IfNullOrEmpty(dataSourceName, nameof(dataSourceName));
            InstanceTree = Throw.IfNull(instanceTree, nameof(instanceTree));
        }
    }
}
