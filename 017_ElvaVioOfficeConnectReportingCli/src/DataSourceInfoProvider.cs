/*
 * Builds the logging and metrics setup for the current data source, tagged with the instance and
 * user it belongs to. It fetches the data instance, then the connection info, then a credential
 * for that instance's data adapter. The application's logging properties get the instance
 * identifier when one exists, and the adapter definition provider turns them into a configuration
 * at Debug level. If there is no instance or no credential, the result still comes back, but with
 * null logger, metrics and additional-info parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class DataSourceInfoProvider : IDataSourceInfoProvider
    {
        private readonly IDataInstanceClient dataInstanceClient;
        private readonly IGetConnectionInfoClient connectionInfoClient;
        private readonly IDataAdapterDefinitionProvider dataAdapterDefinitionProvider;
        private readonly ICredentialProvider credentialProvider;
        private readonly ApplicationInfo applicationInfo;

        public DataSourceInfoProvider(IDataInstanceClient dataInstanceClient, IGetConnectionInfoClient connectionInfoClient, IDataAdapterDefinitionProvider dataAdapterDefinitionProvider, ICredentialProvider credentialProvider, ApplicationInfo applicationInfo)
        {
            this.dataInstanceClient = Throw.IfNull(dataInstanceClient, nameof(dataInstanceClient));
            this.connectionInfoClient = Throw.IfNull(connectionInfoClient, nameof(connectionInfoClient));
            this.dataAdapterDefinitionProvider = Throw.IfNull(dataAdapterDefinitionProvider, nameof(dataAdapterDefinitionProvider));
            this.credentialProvider = Throw.IfNull(credentialProvider, nameof(credentialProvider));
            this.applicationInfo = Throw.IfNull(applicationInfo, nameof(applicationInfo));
        }

        public async Task<DataSourceInfo> GetDataSourceInfo()
        {
            var dataInstance = await this.dataInstanceClient.GetDataInstanceAsync().ConfigureAwait(false);
            // Null when there is no instance or the instance has no Id, and so nothing is added to
            // the logging properties.
            var instanceIdentifier = dataInstance?.Id?.ToString();

            var connectionInfo = await this.connectionInfoClient.GetConnectionInfoAsync().ConfigureAwait(false);
            // A missing instance leaves the credential result null, like the identifier above.
            var credentialResult = dataInstance == null ? null : await this.credentialProvider.GetCredentialAsync(dataInstance.DataAdapterId, connectionInfo).ConfigureAwait(false);
            var loggingProps = this.applicationInfo.ToNamedLoggingProperties();
            // Only a known identifier is appended as the "InstanceIdentifier" property, so logs
            // never carry a null value for it.
            if (instanceIdentifier != null)
            {
                loggingProps = loggingProps.Concat(new[] { new KeyValuePair<string, string>("InstanceIdentifier", instanceIdentifier) });
            }

            // A credential only exists when dataInstance was non-null, so dataInstance is safe to
            // dereference in this branch.
            var dataSourceInfo = credentialResult?.Credential == null
                ? null
                : this.dataAdapterDefinitionProvider.GetLoggingDataSourceInfo(
                    dataInstance.DataAdapterId,
                    connectionInfo,
                    credentialResult.Credential,
                    loggingProps,
                    LogLevel.Debug);

            // Every field is null-propagated, so callers always get an object even when nothing
            // could be resolved.
            return new DataSourceInfo { LoggerConfiguration = dataSourceInfo?.LoggerConfiguration, MetricsLoggerConfiguration = dataSourceInfo?.MetricsLoggerConfiguration, AdditionalInfo = dataSourceInfo?.AdditionalInfo, InstanceIdentifier = instanceIdentifier, UserIdentifier = credentialResult?.Credential?.UserIdentifier};
        }
    }
}
