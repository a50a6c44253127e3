/*
 * Loads the stored report document for a workbook and gets it ready for use. A workbook that
 * cannot be edited is turned away with a message. Otherwise the document is read from the data
 * store, its sheets are set up, and it runs through the document processors one at a time before
 * it is registered with the document manager. Messages from the processors and from the report
 * date check are gathered and shown together at the end. A document that any processor changed is
 * saved straight back. The load timing event starts once the workbook name is known, and the
 * finally block closes it.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;
using ElvaVio.OfficeConnect.Reporting.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// The loading half of <see cref="ApplicationDataStorage"/>.
    /// </summary>
    public partial class ApplicationDataStorage
    {
        /// <inheritdoc />
        public async Task<LoadDocumentResult> LoadDocumentAsync(IWorkbookClientAsync workbookClient, IDataInstanceClient dataInstanceStateProvider)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));

            // Nothing is loaded from a workbook that cannot be edited. The message names
            // location-map protection when any map is protected, and otherwise says the workbook
            // is marked as final.
            if (!await workbookClient.IsEditableAsync().ConfigureAwait(false))
            {
                string finalWarning = await workbookClient.IsAnyLocationMapProtectedAsync().ConfigureAwait(false) ? Resources.LocationMapProtected : Resources.WorkbookMarkedAsFinal;
                await workbookClient.DialogClient.ShowMessageAsync(finalWarning).ConfigureAwait(false);
                // This return comes before the workbook name is read, so no timing event has been
                // started for it.
                return new LoadDocumentResult(null, false, true, false, false);
            }

            // Structure protection only raises a warning, and the load carries on after the
            // message.
            if (await workbookClient.IsStructureProtectedAsync().ConfigureAwait(false))
            {
                await workbookClient.DialogClient.ShowMessageAsync(Resources.WorkbookStructureProtected).ConfigureAwait(false);
            }

            workbookClient.InitializeForContentLoading();

            string workbookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
            TimingEventSource.Log.EventStarted(EventType.LoadDocument, workbookName);
            try
            {
                Logger.WriteInformation("Loading document for workbook {0}", workbookName);

                // When the data store gives no document, its result is returned unchanged and
                // nothing below runs. The finally block still completes the timing event.
                var loadResult = await this.LoadDocumentFromDataStore(workbookClient, workbookName).ConfigureAwait(false);
                var document = loadResult.Document;
                if (document == null)
                {
                    return loadResult;
                }

                // Sheet setup and the later write-back save both use this same sheet identifier
                // cache.
                var cache = await workbookClient.GetSheetIdentifierCache().ConfigureAwait(false);
                await SetupSheetsAsync(document, workbookClient, cache).ConfigureAwait(false);

                // The data source check runs first, then the upgrade; the first failure stops the
                // load, and the document is not added to the document manager.
                IEnumerable<ReportMessage> messages = Enumerable.Empty<ReportMessage>();
                bool hasDocumentChanged = false;
                var instanceProvider = await this.dataAccessClient.CreateInstanceProviderAsync().ConfigureAwait(false);
                // Every processor works on the same document object, so a later one sees the
                // changes made by earlier ones. Messages build up across processors, and a change
                // reported by any one of them is enough to trigger the save further down.
                foreach (var processor in this.GetDocumentProcessors(instanceProvider, dataInstanceStateProvider))
                {
                    var result = await processor.ProcessAsync(document, workbookClient).ConfigureAwait(false);
                    messages = messages.Concat(result.Messages);
                    hasDocumentChanged |= result.HasDocumentChanged;
                    if (!result.Success)
                    {
                        // The messages shown on failure include those of the failed processor and
                        // of every processor before it. No document is passed to the handler,
                        // because the load is being abandoned.
                        if (messages.Any())
                        {
                            await this.HandleReportResultAsync(workbookClient, messages, null, workbookName).ConfigureAwait(false);
                        }

                        return new LoadDocumentResult(null, false, true, false, true);
                    }
                }

                Logger.WriteInformation("Document loaded successfully for workbook {0}", workbookName);
                // This is reached only when every processor succeeded. Registration happens before
                // location maps are created and before the report date check runs on the document.
                await this.AddDocumentToDocumentManager(document, workbookClient).ConfigureAwait(false);

                // Create reference locations
                await workbookClient.CreateLocationMapsAsync().ConfigureAwait(false);

                // The report date is checked now that the full document is in place.
                messages = messages.Concat(await this.EnsureReportDateIsValid(document, dataInstanceStateProvider).ConfigureAwait(false));

                // A document changed while loading (upgraded or moved to the current instance) is
                // written back at once as an internal save.
                if (hasDocumentChanged)
                {
                    // The save comes after registration and location map creation, and it reuses
                    // the cache built during sheet setup.
                    await this.StoreDocumentAsync(workbookClient, false, isInternal: true, storeSheets: true, cache).ConfigureAwait(false);
                }

                // Warnings from processors that succeeded and from the report date check are shown
                // in one go, this time tied to the loaded document.
                if (messages.Any())
                {
                    await this.HandleReportResultAsync(workbookClient, messages, document, workbookName).ConfigureAwait(false);
                }

                return new LoadDocumentResult(document, false, true, true, true);
            }
            finally
            {
                // The load timing event is completed on every exit.
                TimingEventSource.Log.EventCompleted(EventType.LoadDocument, workbookName);
            }
        }
    }
}
