/*
 * Checks that an opened document's stored data source fits the data instances available before the
 * document is used. All instances are loaded, and the current one is either the active instance or
 * the default. If the document records a different data adapter, the user is told and processing
 * stops. Otherwise the document's instance identity is resolved. When that identity is unknown,
 * the user may rebind the document to the current instance or decline. A resolved document
 * instance becomes the active instance, together with the document's property values.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    internal class DocumentDataSourceProcessor : IDocumentProcessor
    {
        private readonly IInstanceProviderAsync instanceProvider;
        private readonly IDataInstanceClient dataInstanceStateProvider;

        public DocumentDataSourceProcessor(IInstanceProviderAsync instanceProvider, IDataInstanceClient dataInstanceStateProvider)
        {
            this.instanceProvider = Throw.IfNull(instanceProvider, nameof(instanceProvider));
            this.dataInstanceStateProvider = Throw.IfNull(dataInstanceStateProvider, nameof(dataInstanceStateProvider));
        }

        public async Task<DocumentResult> ProcessAsync(Document document, IWorkbookClientAsync workbookClient)
        {
            Throw.IfNull(document, nameof(document));
            Throw.IfNull(workbookClient, nameof(workbookClient));
            var dataInstanceResult = await this.instanceProvider.GetInstancesAsync().ConfigureAwait(false);
            // A null result or a null instance list is treated as a fault rather than as an empty
            // set.
            var dataInstances = dataInstanceResult?.DataInstances ?? throw new InvalidOperationException("Data instances can't be null.");

            // An already active instance takes precedence over the default one.
            var currentInstance = this.dataInstanceStateProvider.HasActiveInstance
                ? await this.dataInstanceStateProvider.GetDataInstanceAsync().ConfigureAwait(false)
                : dataInstanceResult.GetDefaultInstance();
            var instanceInfo = await document.GetInstanceInfoAsync().ConfigureAwait(false);

            var dataAdapterId = instanceInfo.DataAdapterId;
            // int.MinValue means the document records no adapter, so the mismatch check is skipped
            // for it.
            if (dataAdapterId != int.MinValue && dataAdapterId != currentInstance.DataAdapterId)
            {
                // Document contains an instance of an unknown data source
                var name = await workbookClient.GetNameAsync().ConfigureAwait(false);
                await workbookClient.DialogClient.ShowMessageAsync(string.Format(CultureInfo.CurrentCulture, Resources.DifferentAdapterMessage, name)).ConfigureAwait(false);
                // The result (false, false) means there is no valid data source and nothing was
                // accepted.
                return new DocumentResult(false, false);
            }

            var (documentInstance, hasValidDataSource, hasUserAcceptedInstance) = await GetDocumentDataInstanceAsync(workbookClient, document, instanceInfo, dataInstanceResult, currentInstance).ConfigureAwait(false);
            // The document instance is null when the document has no identity or the user accepted
            // the current instance. In both cases the active instance is left unchanged.
            if (documentInstance != null)
            {
                this.dataInstanceStateProvider.SetNewInstance(documentInstance, instanceInfo.PropertyValues);
            }

            return new DocumentResult(hasValidDataSource, hasUserAcceptedInstance);
        }

        /// <summary>
        /// Returns the document's matching instance, whether the data source is valid, and whether
        /// the user accepted a switch to the current instance.
        /// </summary>
        private static async Task<(DataInstance, bool, bool)> GetDocumentDataInstanceAsync(IWorkbookClientAsync workbookClient, Document document, ReportInstanceInfo instanceInfo, DataInstanceResult dataInstanceResult, DataInstance currentInstance)
        {
            var identity = instanceInfo.InstanceIdentity;
            DataInstance documentInstance = null;
            bool hasUserAcceptedInstance = false;

            if (identity != null)
            {
                // Check if document contains an instance that is different from the current one
                documentInstance = dataInstanceResult.GetInstance(identity);

                if (documentInstance == null)
                {
                    var useNewInstance = await workbookClient.DialogClient.GetYesNoInputAsync(Resources.DifferentInstanceMessage).ConfigureAwait(false);

                    if (useNewInstance)
                    {
                        // The document is rewritten to the current instance. documentInstance
                        // stays null, so the caller does not replace the active instance.
                        await document.UpdateDataInstanceAsync(currentInstance).ConfigureAwait(false);
                        hasUserAcceptedInstance = true;
                    }
                    else
                    {
                        // User decided to not update the connection info
                        return (null, false, false);
                    }
                }
            }

            // A document without an identity gives (null, true, false): it is valid, and nothing
            // changes.
            return (documentInstance, true, hasUserAcceptedInstance);
        }
    }
}
