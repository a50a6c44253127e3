/*
 * Connects document manager events to workbook status updates and application data storage.
 * RegisterEventsCore subscribes four handlers and UnregisterEventsCore removes the same four. Each
 * synchronous handler starts an async counterpart and passes its task to ThrowIfFaulted. A sheet
 * change updates user options, and when reporting intersections changed it also marks the sheet
 * dirty and refreshes status; the sheet is then stored. A document change can lock data instance
 * selection, mark sheets dirty, store or remove sheets and the document, and finally reset the
 * active sheet's state and options.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
	/// <summary>
	/// Subclasses reach the three clients through protected properties, but the document manager
	/// stays private, so only this class subscribes to its events.
	/// </summary>
	public class DocumentEventListenerClientCore : EventListenerClient
	{
		/// <summary>
		/// Gets the workbook status client.
		/// </summary>
		protected IWorkbookStatusClient WorkbookStatusClient { get; }
		
		/// <summary>
		/// Gets the ElvaVio application client.
		/// </summary>
		protected ISpreadsheetApplicationClientAsync ApplicationClient { get; }

		/// <summary>
		/// Gets the ElvaVio application data storage.
		/// </summary>
		protected IApplicationDataStorage ApplicationDataStorage { get; }
		
		/// <summary>
		/// Source of all four events. The same instance is used to subscribe and unsubscribe, so
		/// the handlers added in RegisterEventsCore are exactly the ones removed later.
		/// </summary>
		private readonly DocumentManager documentManager;
		
		public DocumentEventListenerClientCore(
			DocumentManager documentManager,
			ISpreadsheetApplicationClientAsync applicationClient,
			IApplicationDataStorage applicationDataStorage,
			IWorkbookStatusClient workbookStatusClient
		)
		{
			// Every dependency goes through Throw.IfNull, and the value it returns is what gets
			// stored.
			this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
			ApplicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
			ApplicationDataStorage = Throw.IfNull(applicationDataStorage, nameof(applicationDataStorage));
			WorkbookStatusClient = Throw.IfNull(workbookStatusClient, nameof(workbookStatusClient));
		}
		
		/// <summary>
		/// Represents the core implementation of the adding event handlers to manager events.
		/// </summary>
		protected override void RegisterEventsCore()
		{
			// The handlers are method groups, so UnregisterEventsCore can detach them with equal
			// delegates. Any subscription left attached keeps this client referenced by the
			// manager's event.
			this.documentManager.SheetChanged += OnSheetChanged;
			this.documentManager.SheetRefreshed += OnSheetRefresh;
			this.documentManager.DocumentCreated += OnDocumentCreated;
			this.documentManager.DocumentChanged += this.OnDocumentChanged;
		}

		/// <summary>
		/// Represents the core implementation of the removing event handlers to manager events.
		/// </summary>
		protected override void UnregisterEventsCore()
		{
			// This must mirror RegisterEventsCore exactly; a handler missing here stays attached
			// after unregistering.
			this.documentManager.SheetChanged -= OnSheetChanged;
			this.documentManager.SheetRefreshed -= OnSheetRefresh;
			this.documentManager.DocumentCreated -= OnDocumentCreated;
			this.documentManager.DocumentChanged -= this.OnDocumentChanged;
		}
		
		/// <summary>
		/// Handles the sheet change event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		private async Task OnSheetChangedAsync(SheetChangedEventArgs e)
		{
			Logger.WriteVerbose("SheetChanged handling has begun");
			// User options are updated on every sheet change, with the flag telling whether
			// reporting intersections changed. The call is awaited before any dirty-marking
			// starts.
			await WorkbookStatusClient.UpdateUserOptionsAsync(e.ReportingIntersectionsChanged).ConfigureAwait(false);
			if (e.ReportingIntersectionsChanged)
			{
				// Only an intersection change marks the definition dirty and refreshes review and
				// active-sheet status. The flag is set before the two status calls run.
				MarkReportDefinitionAsDirty(e.Sheet);

				WorkbookStatusClient.UpdateSheetReviewInfo();

				await WorkbookStatusClient.UpdateActiveSheetStatus(e.Sheet).ConfigureAwait(false);
			}

			// The sheet is stored through the active workbook client rather than one looked up
			// from e.Document, and this happens whether or not intersections changed.
			var workbookClient = ApplicationClient.GetActiveWorkbookClient();

			await ApplicationDataStorage.StoreSheetAsync(workbookClient, e.Document, e.Sheet).ConfigureAwait(false);
			Logger.WriteVerbose("SheetChanged handling has ended for");
		}

		private void OnSheetChanged(object sender, SheetChangedEventArgs e)
		{
			// The event signature returns void, so the async work is started here and its task is
			// handed to ThrowIfFaulted rather than awaited.
			OnSheetChangedAsync(e).ThrowIfFaulted();
		}

		/// <summary>
		/// Handles the sheet refresh event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		private async Task OnSheetRefreshedAsync(SheetChangedEventArgs e)
		{
			// A refresh only updates the active-sheet status; it neither marks definitions dirty
			// nor stores anything.
			Throw.IfNull(e, nameof(e));
			await WorkbookStatusClient.UpdateActiveSheetStatus(e.Sheet).ConfigureAwait(false);
		}

		private void OnSheetRefresh(object sender, SheetChangedEventArgs e)
		{
			OnSheetRefreshedAsync(e).ThrowIfFaulted();
		}
		
		/// <summary>
		/// A sheet without a ReportSheetDefinition is left untouched. Otherwise HasChanges is set
		/// to true, and nothing in this class clears it.
		/// </summary>
		private static void MarkReportDefinitionAsDirty(OfficeConnect.DocumentModel.Sheet sheet)
		{
			var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			if (sheetDefinition is { })
			{
				sheetDefinition.HasChanges = true;
			}
		}
		
		/// <summary>
		/// Handles the document creation event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		/// <param name="sender">Reserved for future use.</param>
		private void OnDocumentCreated(object sender, DocumentCreatedEventArgs e)
		{
			OnDocumentCreatedAsync(e).ThrowIfFaulted();
		}

		/// <summary>
		/// Handles the document creation event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		private async Task OnDocumentCreatedAsync(DocumentCreatedEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException(nameof(e));
			}

			Logger.WriteVerbose("DocumentCreation handling has begun");

			// Create Maps
			var workbookClient = await ApplicationClient.GetContainerClientAsync(e.ContainerName).ConfigureAwait(false);
			// Location maps are created on the container named by e.ContainerName, and this call
			// is awaited first, so the subclass hook runs only after it finishes.
			await workbookClient.CreateLocationMapsAsync().ConfigureAwait(false);
			await OnDocumentCreatedCore(e).ConfigureAwait(false);

			Logger.WriteVerbose("DocumentCreation handling has ended");
		}

		/// <summary>
		/// Extension point awaited last during document creation; the default does nothing.
		/// </summary>
		protected virtual Task OnDocumentCreatedCore(DocumentCreatedEventArgs e)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Handles the document change event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		/// <param name="sender">Reserved for future use.</param>
		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			OnDocumentChangedAsync(e).ThrowIfFaulted();
		}

		/// <summary>
		/// Handles the document change event.
		/// </summary>
		private async Task OnDocumentChangedAsync(DocumentChangedEventArgs e)
		{
			// The container client is looked up by document id and reused for locking, storing and
			// reading the active worksheet.
			var workbookClient = await ApplicationClient.GetContainerClientAsync(e.Document.Id).ConfigureAwait(false);
			Logger.WriteVerbose("DocumentChanged handling has begun");
			// The EventStarted and EventCompleted timing calls bracket the whole handler and are
			// keyed by the document id.
			TimingEventSource.Log.EventStarted(EventType.DocumentChange, e.Document.Id.ToString());

			// Only Refresh and ReRefresh lock data instance selection, and they do it before any
			// sheet is touched.
			if (e.ChangeType == DocumentChangeType.Refresh || e.ChangeType == DocumentChangeType.ReRefresh)
			{
				await WorkbookStatusClient.LockDataInstanceSelection(workbookClient.Identity).ConfigureAwait(false);
			}
			
			// Refresh, Recalculate and InitialDisplay mark sheets dirty. When AllSheetsAffected is
			// true, every sheet of the document is enumerated. Otherwise only e.Sheets is used,
			// and nothing is marked when it is null.
			if (e.ChangeType == DocumentChangeType.Refresh || e.ChangeType == DocumentChangeType.Recalculate || e.ChangeType == DocumentChangeType.InitialDisplay)
			{
				if (e.AllSheetsAffected || e.Sheets != null)
				{
					if (e.AllSheetsAffected)
					{
						await foreach (var sheet in e.Document.GetSheetsAsync().ConfigureAwait(false))
						{
							MarkReportDefinitionAsDirty(sheet);
						}
					}
					else
					{
						foreach (var sheet in e.Sheets)
						{
							MarkReportDefinitionAsDirty(sheet);
						}
					}
				}
			}
			
			// Collects whether the document needs storing. For example, a ReRefresh over three
			// sheets where only the second has groups stores all three sheets and then the
			// document once.
			bool storeDocument = false;
			// ReRefresh and InitialDisplay store each affected sheet, and the document too if any
			// of them has groups.
			if (e.ChangeType == DocumentChangeType.ReRefresh || e.ChangeType == DocumentChangeType.InitialDisplay)
			{
				if (e.AllSheetsAffected)
				{
					await foreach (var sheet in e.Document.GetSheetsAsync().ConfigureAwait(false))
					{
						storeDocument = await StoreSheetAndDocumentIfSheetAdditionalDataExist(e, workbookClient, storeDocument, sheet).ConfigureAwait(false);
					}
				}
				else if (e.Sheets != null)
				{
					// As in the dirty-marking step above, a null e.Sheets is skipped here when
					// AllSheetsAffected is false.
					foreach (var sheet in e.Sheets)
					{
						storeDocument = await StoreSheetAndDocumentIfSheetAdditionalDataExist(e, workbookClient, storeDocument, sheet).ConfigureAwait(false);
					}
				}
			}
			else if (e.ChangeType == DocumentChangeType.SheetMove)
			{
				// SheetMove removes each affected sheet from storage instead of storing it, with
				// the same grouping rule deciding whether the document is stored afterwards.
				if (e.AllSheetsAffected)
				{
					await foreach (var sheet in e.Document.GetSheetsAsync().ConfigureAwait(false))
					{
						storeDocument = await RemoveSheetAndDocumentIfSheetAdditionalDataExist(e, workbookClient, storeDocument, sheet).ConfigureAwait(false);                        
					}
				}
				else
				{
					foreach (var sheet in e.Sheets)
					{
						storeDocument = await RemoveSheetAndDocumentIfSheetAdditionalDataExist(e, workbookClient, storeDocument, sheet).ConfigureAwait(false);
					}
				}
			}
			else if (e.ChangeType != DocumentChangeType.RemoveAllSheets)
			{
				// Every remaining change type except RemoveAllSheets, Refresh and Recalculate
				// among them, stores the document unconditionally. RemoveAllSheets stores nothing
				// here.
				storeDocument = true;
			}

			if (storeDocument)
			{
				// The document is stored at most once per event, after all per-sheet work is done.
				await ApplicationDataStorage.StoreDocumentAsync(workbookClient, false, true, false).ConfigureAwait(false);
			}

			var worksheetClient = await workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
			var sheetId = await worksheetClient.GetSheetIdAsync().ConfigureAwait(false);
			// The active sheet is found in e.Document by the id of the workbook's active
			// worksheet, and it is what SetSheetState receives.
			var activeSheet = await e.Document.GetSheetAsync(sheetId).ConfigureAwait(false);

			if (e.ChangeType == DocumentChangeType.Refresh || e.ChangeType == DocumentChangeType.Recalculate)
			{
				var documentDefinition = e.Document.GetDefinition<ReportDocumentDefinition>();
				// A missing document definition counts as filters disabled.
				bool isCriteriaEnabled = documentDefinition?.IsCriteriaEnabled ?? false;
				WorkbookStatusClient.UpdateWorkbookFiltersEnabled(isCriteriaEnabled);
			}

			// Column lines are set for every change type except InitialDisplay.
			var setColumnLines = e.ChangeType != DocumentChangeType.InitialDisplay;
			TimingEventSource.Log.SubEventStarted(EventType.DocumentChange, EventType.SetSheetState, string.Empty);
			// The sheet state is set before all options are updated; both fall inside the
			// SetSheetState timing sub-event.
			await WorkbookStatusClient.SetSheetState(activeSheet, setColumnLines).ConfigureAwait(false);
			await WorkbookStatusClient.UpdateAllOptionsAsync().ConfigureAwait(false);
			TimingEventSource.Log.SubEventCompleted(EventType.DocumentChange, EventType.SetSheetState, string.Empty);

			TimingEventSource.Log.EventCompleted(EventType.DocumentChange, e.Document.Id.ToString());
			Logger.WriteVerbose("DocumentChanged handling has ended");
		}

		/// <summary>
		/// The sheet is always stored. Once storeDocument is true it stays true and the definition
		/// is not read again; otherwise it becomes true only when the sheet definition has groups.
		/// A null definition counts as having no groups.
		/// </summary>
		private async Task<bool> StoreSheetAndDocumentIfSheetAdditionalDataExist(DocumentChangedEventArgs e, IWorkbookClientAsync workbookClient, bool storeDocument, OfficeConnect.DocumentModel.Sheet sheet)
		{
			await ApplicationDataStorage.StoreSheetAsync(workbookClient, e.Document, sheet).ConfigureAwait(false);
			if (!storeDocument)
			{
				var definition = sheet.GetDefinition<ReportSheetDefinition>();
				if (definition?.HasGroups ?? false)
				{
					storeDocument = true;
				}
			}

			return storeDocument;
		}

		/// <summary>
		/// The counterpart of the store helper for moved sheets. It logs and removes the sheet,
		/// then applies the same rule: storeDocument only ever changes from false to true, and only
		/// for a definition with groups.
		/// </summary>
		private async Task<bool> RemoveSheetAndDocumentIfSheetAdditionalDataExist(DocumentChangedEventArgs e, IWorkbookClientAsync workbookClient, bool storeDocument, OfficeConnect.DocumentModel.Sheet sheet)
		{
			Logger.WriteInformation(
				"Worksheet is moved to another workbook, so sheet (id = '{0}') is being removed from the document.",
				sheet.Id
			);
			await ApplicationDataStorage.RemoveSheetAsync(workbookClient, e.Document, sheet).ConfigureAwait(false);
			if (!storeDocument)
			{
				var definition = sheet.GetDefinition<ReportSheetDefinition>();
				if (definition?.HasGroups ?? false)
				{
					storeDocument = true;
				}
			}

			return storeDocument;
		}
	}
}
