/*
 * Extension methods on Document find or create the reporting sheet, read its
 * ReportSheetDefinition, work out which data instance and adapter the document reports on, and
 * write that instance identity into every element set. Each synchronous wrapper blocks on its
 * async counterpart through GetAwaiter().GetResult(). Instance info comes from the
 * ReportDocumentDefinition when it holds one. Otherwise it is built from the first element set
 * found, checking the document criteria first and then sheets in SheetIdentities order.
 * UpdateDataInstanceAsync relies on the private GetAllElementSetsAsync, which joins the
 * document-level sets with each sheet's sets from SheetExtensions.GetAllElementSets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public static class DocumentExtensions
    {
        /// <summary>
        /// The worksheet client decides whether its worksheet is a reporting sheet. If it is, the
        /// stored sheet id is looked up in the document. When no sheet results, a new sheet named
        /// after the worksheet is added, its id is written back to the client, a fresh
        /// ReportSheetDefinition is attached and SheetAdded is raised. An existing sheet is only
        /// given a definition if it lacks one.
        /// </summary>
        public static async Task<Sheet> GetOrCreateReportingSheetAsync(this Document document, IWorksheetClientAsync worksheetClient, IDocumentManager documentManager)
        {
            if (document == null)
            {
                throw new System.ArgumentNullException(nameof(document));
            }
            if (worksheetClient == null)
            {
                throw new System.ArgumentNullException(nameof(worksheetClient));
            }
            if (documentManager == null)
            {
                throw new System.ArgumentNullException(nameof(documentManager));
            }
            // When found is false the lookup is skipped, sheet stays null and the create branch
            // always runs.
            var found = await worksheetClient.IsReportingSheetAsync().ConfigureAwait(false);

            Sheet sheet = null;
            if (found)
            {
                // A report sheet whose stored id is not in the document gets a null sheet here
                // and takes the create branch below.
                sheet = await document.GetSheetAsync(await worksheetClient.GetSheetIdAsync().ConfigureAwait(false)).ConfigureAwait(false);
            }
            if (sheet == null)
            {
                sheet = document.AddSheet(await worksheetClient.GetSheetNameAsync().ConfigureAwait(false));
                 // Writing the new id back means a later GetSheetIdAsync resolves to this sheet
                 // instead of creating another one on the next call.
                 await worksheetClient.SetSheetIdAsync(sheet.Id).ConfigureAwait(false);

                sheet.AddDefinition(new ReportSheetDefinition());

                // SheetAdded is raised only on the create path; attaching a missing definition in
                // the else branch raises no event.
                documentManager.OnDocumentChanged(documentManager, new DocumentChangedEventArgs(document, sheet, DocumentChangeType.SheetAdded));
            }
            else
            {
                // A null result here leads to a new ReportSheetDefinition, so every returned sheet
                // carries one.
                if (sheet.GetOrCreateReportSheetDefinition() == null)
                {
                    sheet.AddDefinition(new ReportSheetDefinition());
                }
            }

            return sheet;
        }

        /// <summary>
        /// Get or add the report sheet in the provided document. The document manager is used to notify listeners that the
        /// document changed.
        /// </summary>
        public static Sheet GetOrCreateReportingSheet(this Document document, IWorksheetClient worksheetClient, DocumentManager documentManager)
        {
            // Blocks the caller until the async version completes, including any sheet creation
            // and the event it raises.
            return document.GetOrCreateReportingSheetAsync(worksheetClient, documentManager).GetAwaiter().GetResult();
        }

        public static async Task<ReportSheetDefinition> GetReportSheetDefinitionAsync(this Document document, IWorksheetClientAsync worksheetClient)
        {
            if (document == null)
            {
                throw new System.ArgumentNullException(nameof(document));
            }
            if (worksheetClient == null)
            {
                throw new System.ArgumentNullException(nameof(worksheetClient));
            }
            // Reads the sheet id from the client and defers to the Guid overload, so an empty or
            // unknown id gives null.
            return await document.GetReportSheetDefinitionAsync(await worksheetClient.GetSheetIdAsync().ConfigureAwait(false)).ConfigureAwait(false);
        }

        public static ReportSheetDefinition GetReportSheetDefinition(this Document document, IWorksheetClient worksheetClient)
        {
            return document.GetReportSheetDefinitionAsync(worksheetClient).GetAwaiter().GetResult();
        }

        public static async Task<ReportSheetDefinition> GetReportSheetDefinitionAsync(this Document document, System.Guid sheetId)
        {
            if (document == null)
            {
                throw new System.ArgumentNullException(nameof(document));
            }
            // Guid.Empty means no sheet is associated and returns null without a lookup.
            if (!sheetId.Equals(System.Guid.Empty))
            {
                // Make sure the current sheet is a report sheet
                var currentSheet = await document.GetSheetAsync(sheetId).ConfigureAwait(false);
                if (currentSheet != null)
                {
                    // The result is null for Guid.Empty and for an id the document does not hold;
                    // only a found sheet yields its definition.
                    return currentSheet.GetDefinition<ReportSheetDefinition>();
                }
            }
            return null;
        }

        public static ReportSheetDefinition GetReportSheetDefinition(this Document document, System.Guid sheetId)
        {
            return document.GetReportSheetDefinitionAsync(sheetId).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Stored InstanceInfo on the ReportDocumentDefinition wins. Only when it is missing is
        /// info derived from the first element set.
        /// </summary>
        public static async Task<ReportInstanceInfo> GetInstanceInfoAsync(this Document document)
        {
            if (document == null)
            {
                throw new System.ArgumentNullException(nameof(document));
            }
            var instanceInfo = document.GetDefinition<ReportDocumentDefinition>()?.InstanceInfo;
            if (instanceInfo == null)
            {
                var firstElementSet = await document.GetFirstElementSetsAsync().ConfigureAwait(false);
                // With no element set anywhere, this builds ReportInstanceInfo(int.MinValue,
                // null), so the method returns an object rather than null. Example: a new document
                // with no criteria gives an identity of null and adapter id int.MinValue.
                instanceInfo = new ReportInstanceInfo(firstElementSet?.AdapterId ?? int.MinValue, firstElementSet?.InstanceIdentity);
            }
            return instanceInfo;
        }

        public static async Task<Identity> GetFirstDataInstanceIdentityAsync(this Document document)
        {
            var info = await document.GetInstanceInfoAsync().ConfigureAwait(false);
            return info?.InstanceIdentity;
        }

        public static Identity GetFirstDataInstanceIdentity(this Document document)
        {
            return document.GetFirstDataInstanceIdentityAsync().GetAwaiter().GetResult();
        }

        public static async Task<int?> GetFirstAdapterIdAsync(this Document document)
        {
            var info = await document.GetInstanceInfoAsync().ConfigureAwait(false);
            return info?.DataAdapterId;
        }

        /// <summary>
        /// Returns the instance whose Id equals the document's first data instance identity,
        /// searching the given trees depth-first. It returns null when the document has no identity
        /// or nothing matches.
        /// </summary>
        public static async Task<DataInstance> FindDataInstanceAsync(this Document document, IEnumerable<DataInstance> instances)
        {
            if (document == null)
            {
                throw new System.ArgumentNullException(nameof(document));
            }
            if (instances == null)
            {
                throw new System.ArgumentNullException(nameof(instances));
            }
            var instanceIdentity = await document.GetFirstDataInstanceIdentityAsync().ConfigureAwait(false);
            // A null identity has nothing to match, so the tree is not walked at all.
            if (instanceIdentity != null)
            {
                return FindInstance(instances);
            }
            return null;

            // Recursively search the given 'internalInstances', along with each instance's children, for 'instanceIdentity'.
            DataInstance FindInstance(IEnumerable<DataInstance> internalInstances)
            {
                foreach (var internalInstance in internalInstances)
                {
                    if (internalInstance.Id.Equals(instanceIdentity))
                    {
                        return internalInstance;
                    }
                    // Children are searched before the next sibling. For roots [A(children B, C),
                    // D], the order is A, B, C, D, and the first match wins.
                    var result = FindInstance(internalInstance.Children);
                    if (result != null)
                    {
                        return result;
                    }
                }
                return null;
            }
        }

        public static DataInstance FindDataInstance(this Document document, IEnumerable<DataInstance> instances)
        {
            return document.FindDataInstanceAsync(instances).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Points the whole document at documentInstance in three steps. It rewrites the identity
        /// on the document and sheet element sets, stores the instance info on the
        /// ReportDocumentDefinition, then updates the report groups.
        /// </summary>
        public static async Task UpdateDataInstanceAsync(this Document document, DataInstance documentInstance)
        {
            if (document == null)
            {
                throw new System.ArgumentNullException(nameof(document));
            }
            if (documentInstance == null)
            {
                throw new System.ArgumentNullException(nameof(documentInstance));
            }

            var instanceIdentity = documentInstance.Id;
            // Update element sets in document
            var elementSets = await document.GetAllElementSetsAsync().ConfigureAwait(false);
            foreach (var elementSet in elementSets)
            {
                // Only sets whose identity differs are reassigned; the end state is the same as
                // assigning all.
                if (!elementSet.InstanceIdentity.Equals(instanceIdentity))
                {
                    elementSet.InstanceIdentity = instanceIdentity;
                }
            }

            var definition = document.GetDefinition<ReportDocumentDefinition>();
            // The document must already carry a ReportDocumentDefinition, for example one attached
            // by GetOrCreateReportingDocumentAsync, because definition is used without a null
            // check.
            definition.SetInstanceInfo(documentInstance);

            // Update element sets in any report groups
            await document.UpdateInstanceIdentityForAllGroupsAsync(instanceIdentity).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true if document has any report groups.
        /// </summary>
        public static bool HasReportGroups(this Document document)
        {
            // A null document or a missing definition both give false rather than throwing.
            return document?.GetDefinition<ReportDocumentDefinition>()?.HasGroups == true;
        }

        /// <summary>
        /// Returns all element sets defined in the Report Document and in every Report Sheet.
        /// </summary>
        private static async Task<IEnumerable<ReportElementSet>> GetAllElementSetsAsync(this Document document)
        {
            // Builds a deferred Concat chain. Sheets are fetched during the loop, but their
            // element sets are only enumerated when the caller iterates the result.
            var documentElementSets = document.GetDefinition<ReportDocumentDefinition>()?.Criteria?.ElementSets
                    ?? Enumerable.Empty<ReportElementSet>();
            foreach (var sheetIdentity in document.SheetIdentities)
            {
                var sheet = await document.GetSheetAsync(sheetIdentity.Id).ConfigureAwait(false);
                documentElementSets = documentElementSets.Concat(sheet.GetAllElementSets());
            }
            return documentElementSets;
        }

        /// <summary>
        /// Return the First ReportElementSet in the document, otherwise null.
        /// </summary>
        private static async Task<ReportElementSet> GetFirstElementSetsAsync(this Document document)
        {
            // Document-level sets take precedence. Sheets are consulted only when there are none,
            // and the search stops at the first sheet with any.
            var elmSets = document.GetDefinition<ReportDocumentDefinition>()?.Criteria?.ElementSets
                          ?? Enumerable.Empty<ReportElementSet>();
            if (elmSets.IsNullOrEmpty())
            {
                foreach (var sheetIdentity in document.SheetIdentities)
                {
                    var sheet = await document.GetSheetAsync(sheetIdentity.Id).ConfigureAwait(false);
                    elmSets = sheet.GetAllElementSets();
                    // Example: with no document sets, sheet 1 empty and sheet 2 holding two sets,
                    // the loop stops at sheet 2 and its first set is returned.
                    if (!elmSets.IsNullOrEmpty())
                    {
                        break;
                    }
                }
            }
            // FirstOrDefault returns null when neither the document nor any sheet has an element
            // set.
            return elmSets.FirstOrDefault();
        }
    }
}
