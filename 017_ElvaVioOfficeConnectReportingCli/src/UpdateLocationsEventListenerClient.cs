/*
 * Keeps a document's locations in step with the spreadsheet by reacting to sheet activation and
 * location-change events from the application client. Both events lead to UpdateLocations, which
 * runs behind a single AsyncLock, maps the workbook to a managed document and sheet, and runs an
 * update service created for that document. After a location change, the sheet review info is also
 * refreshed once the update has finished. RegisterEventsCore subscribes the handlers, and
 * UnregisterEventsCore detaches the same two handlers.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
   public class UpdateLocationsEventListenerClient : EventListenerClient
   {
      private readonly IUpdateLocationsServiceFactory updateLocationsServiceFactory;

      private readonly IDocumentManager documentManager;

      private readonly ISpreadsheetApplicationClientAsync applicationClient;

      /// <summary>
      /// Shared by every UpdateLocations call, so overlapping events run one at a time and their
      /// updates do not interleave.
      /// </summary>
      private readonly AsyncLock asyncLock;

      private readonly IWorkbookStatusClient workbookStatusClient;

      public UpdateLocationsEventListenerClient(ISpreadsheetApplicationClientAsync applicationClient, IDocumentManager documentManager, IUpdateLocationsServiceFactory updateLocationsServiceFactory, IWorkbookStatusClient workbookStatusClient)
      {
         this.updateLocationsServiceFactory = Throw.IfNull(updateLocationsServiceFactory, nameof(updateLocationsServiceFactory));
         this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
         this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));

         this.asyncLock = new AsyncLock();

         this.workbookStatusClient = Throw.IfNull(workbookStatusClient, nameof(workbookStatusClient));
      }

      protected override void RegisterEventsCore()
      {
         this.applicationClient.SheetActivate += this.OnSheetActivated;
         this.applicationClient.LocationManager.LocationsChanged += this.OnLocationChanged;
      }

      protected override void UnregisterEventsCore()
      {
         this.applicationClient.SheetActivate -= this.OnSheetActivated;
         this.applicationClient.LocationManager.LocationsChanged -= this.OnLocationChanged;
      }

      private void OnSheetActivated(object sender, SheetEventArgs e)
      {
         // An event handler cannot await, so the returned task is passed to ThrowIfFaulted instead
         // of being awaited here.
         this.UpdateLocations(e.BookName, e.SheetIdentifier).ThrowIfFaulted();
      }

      private void OnLocationChanged(object sender, LocationsChangedEventArgs e)
      {
         // Only spreadsheet-specific arguments carry a BookName; any other kind of location-change
         // argument is ignored.
         if (!(e is SpreadsheetLocationsChangedEventArgs spreadsheetEventArgs))
         {
            return;
         }

         this.HandleLocationsChanged(spreadsheetEventArgs.BookName).ThrowIfFaulted();
      }

      private async Task HandleLocationsChanged(string bookName)
      {
         // Passing a null sheet identifier makes GetDocumentAndSheet use the active worksheet.
         await this.UpdateLocations(bookName, null)
                   .ConfigureAwait(false);

         // Runs only after the location update completes, so the review info reflects the new
         // locations.
         this.workbookStatusClient.UpdateSheetReviewInfo();
      }

      private async Task UpdateLocations(string bookName, string sheetIdentifier)
      {
         // The lock covers both the lookup and the update, so a second event waits until the first
         // has finished.
         using (await this.asyncLock.LockAsync()
                          .ConfigureAwait(false))
         {
            var (document, sheet) = await this.GetDocumentAndSheet(bookName, sheetIdentifier)
                                              .ConfigureAwait(false);

            // Workbooks with no managed document and sheets with an empty id are skipped without
            // error.
            if (document is null || sheet is null)
            {
               return;
            }

            var updateLocationService = this.updateLocationsServiceFactory.CreateService(document);

            await updateLocationService.UpdateAsync(bookName, sheet, true)
                                       .ConfigureAwait(false);
         }
      }

      private async Task<(Document, Sheet)> GetDocumentAndSheet(string bookName, string sheetIdentifier)
      {
         var workbookClient = await this.applicationClient.GetContainerClientAsync(bookName)
                                        .ConfigureAwait(false);

         var documentId = await workbookClient.GetDocumentIdAsync()
                                              .ConfigureAwait(false);

         var document = this.documentManager.GetDocument(documentId);

         // When no document is found, both values are returned as default, and UpdateLocations
         // treats that as nothing to do.
         if (document is null)
         {
            return (default, default);
         }

         // Sheet activation supplies an identifier, while location changes pass null; null and the
         // empty string both select the active worksheet.
         var worksheetClient = string.IsNullOrEmpty(sheetIdentifier)
                                          ? await workbookClient.GetActiveWorksheetClientAsync()
                                                                .ConfigureAwait(false)
                                          : workbookClient.GetWorksheetClientByIdentifier(sheetIdentifier);

         var sheetId = await worksheetClient.GetSheetIdAsync()
                                            .ConfigureAwait(false);

         // An empty sheet id yields a null sheet without asking the document for it.
         var sheet = sheetId.IsEmpty() ? null : 
                                         await document.GetSheetAsync(sheetId)
                                                       .ConfigureAwait(false);

         return (document, sheet);
      }
   }
}
