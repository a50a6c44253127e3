using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using static ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.DocumentManagerExtensions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// This service keeps the reporting model in step with sheet copy and move operations in the
    /// spreadsheet application. Each operation moves the sheets first and then maps the original
    /// sheet keys to the new sheet names.
    /// </summary>
    public class CopyMoveSheetService : ICopyMoveSheetService
    {
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly ILocationManager locationManager;
        private readonly DocumentManager documentManager;

        public CopyMoveSheetService(ApplicationSession applicationSession,
            ISpreadsheetApplicationClient applicationClient,
            ILocationManager locationManager,
            DocumentManager documentManager)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
        }

        /// <summary>
        /// Copies the sheets represented in sourceSheetInfo to the end of the workbook of the first BookLocationInfo of sourceSheetInfo.
        /// </summary>
        /// <param name="sourceSheetInfo">Information representing what sheets to copy as well as which book they currently exist in.</param>
        public void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo)
        {
            this.CopyMove(sourceSheetInfo, true);
        }

        /// <summary>
        /// Copies the sheets represented in sourceSheetInfo to the end of the workbook represented in targetBookInfo.
        /// </summary>
        /// <param name="sourceSheetInfo">Information representing what sheets to copy as well as which book they currently exist in.</param>
        /// <param name="targetBookInfo">Information representing the book to copy sheets to.</param>
        public void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo)
        {
            this.CopyMove(sourceSheetInfo, targetBookInfo, true);
        }

        /// <summary>
        /// Copies the sheets represented in sourceSheetInfo to the book represented in beforeSheetInfo.
        /// The copied sheets will be placed before the sheet represented in beforeSheetInfo.
        /// </summary>
        /// <param name="sourceSheetInfo">Information representing what sheets to copy as well as which book they currently exist in.</param>
        /// <param name="beforeSheetInfo">Information representing the book to copy sheets and what sheet to copy before.</param>
        public void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo)
        {
            this.CopyMove(sourceSheetInfo, beforeSheetInfo, true);
        }

        /// <summary>
        /// Checks to see whether or not a copy can be made from one book location to another.
        /// </summary>
        /// <param name="bookInfo">The book location that sheets are to be copied from.</param>
        /// <param name="targetBookInfo">The book location that sheets are to be moved to.</param>
        public CanCopyMoveResult CanCopy(BookLocationInfo bookInfo, BookLocationInfo targetBookInfo)
        {
            if (bookInfo == null)
            {
                throw new ArgumentNullException(nameof(bookInfo));
            }

            // if the book doesn't have a report document, then we can't copy/move.
            var document = documentManager.GetDocument(this.applicationClient.GetContainerClient(bookInfo.BookName));
            // Copying is allowed only from a book that has a reporting document. Other books throw
            // here rather than returning a result.
            if (document == null)
            {
                throw new InvalidOperationException("Copy/Move is only allowed from a reporting document.");
            }

            // A convert is needed only when the target resolves to a different data instance than
            // the source.
            if (this.RequiresInstanceConvert(bookInfo, targetBookInfo))
            {
                return CanCopyMoveResult.InstanceConvert;
            }

            return CanCopyMoveResult.Allowed;
        }

        /// <summary>
        /// Moves the sheets represented in sourceSheetInfo to the end of the workbook of the first BookLocationInfo of sourceSheetInfo.
        /// </summary>
        /// <param name="sourceSheetInfo">Information representing what sheets to move.</param>
        public void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo)
        {
            this.CopyMove(sourceSheetInfo, false);
        }

        /// <summary>
        /// Moves the sheets represented in sourceSheetInfo to the end of the workbook represented in targetBookInfo.
        /// </summary>
        /// <param name="sourceSheetInfo">Information representing what sheets to move.</param>
        /// <param name="targetBookInfo">Information representing the book to move the sheets to.</param>
        public void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo)
        {
            this.CopyMove(sourceSheetInfo, targetBookInfo, false);
        }

        /// <summary>
        /// Moves the sheets represented in sourceSheetInfo to the book represented in beforeSheetInfo.
        /// The sheets being moved will be placed before the sheet represented in beforeSheetInfo.
        /// </summary>
        /// <param name="sourceSheetInfo">Information representing what sheets to copy as well as which book they currently exist in.</param>
        /// <param name="beforeSheetInfo">Information representing the book to copy sheets and what sheet to copy before.</param>
        public void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo)
        {
            this.CopyMove(sourceSheetInfo, beforeSheetInfo, false);
        }

        /// <summary>
        /// Checks to see whether or not a move can be made from one book location to another.
        /// </summary>
        /// <param name="sourceSheetInfo">The sheets that are to be moved to the new book location.</param>
        /// <param name="targetBookInfo">The book location that sheets are to be moved to.</param>
        public CanCopyMoveResult CanMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo)
        {
            if (sourceSheetInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.");
            }

            var bookInfo = sourceSheetInfo.First().BookLocationInfo;
            // The book names are compared ignoring case here, so a move within the same book is
            // always allowed, and the visible-sheet and instance checks are skipped. A null
            // targetBookInfo gives a null name, which never matches, so the checks run.
            if (bookInfo.BookName.Equals(targetBookInfo?.BookName, StringComparison.OrdinalIgnoreCase))
            {
                return CanCopyMoveResult.Allowed;
            }

            var sheetNames = applicationClient.GetContainerClient(bookInfo.BookName).AllVisibleSheetNames;
            // SetEquals ignores order and duplicates and counts only visible sheets. For example,
            // visible sheets {A, B} and sources [B, A, A] match, so the move is refused because it
            // would take every visible sheet out of the source book.
            if (new HashSet<string>(sheetNames).SetEquals(sourceSheetInfo.Select(s => s.SheetInfo.SheetName)))
            {
                return CanCopyMoveResult.MovingAllSheetsNotAllowed;
            }

            // Once the book and sheet-count checks pass, a move to another book follows the same
            // rules as a copy: it needs a reporting source document and may need an instance
            // convert.
            return CanCopy(bookInfo, targetBookInfo);
        }

        private void CopyMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, bool isCopy)
        {
            if (sourceSheetInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(sourceSheetInfo));
            }

            var actionId = Guid.NewGuid().ToString();
            // The completed event is raised only after a normal return. An exception leaves this
            // timing event open.
            TimingEventSource.Log.EventStarted(EventType.SheetRename, actionId);

            // Only the first entry's book is used, so all entries are expected to come from the
            // same book.
            var sourceBookInfo = sourceSheetInfo.First().BookLocationInfo;
            var bookName = sourceBookInfo.BookName;
            var document = documentManager.GetDocument(this.applicationClient.GetContainerClient(bookName));

            IWorkbookClient newWorkbookClient = null;
            Document newDocument = null;

            // Both the sheet operation and the model update run with screen updates suspended, so
            // the user does not see the intermediate states.
            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                CopyMoveSheetResult result;

                if (newWorkbookClient == null)
                {
                    // Copy/Move the sheet in the current book, then assume that new book is the one the sheets were copied/moved to.
                    result = isCopy ?
                        applicationClient.CopySheets(bookName, sourceSheetInfo.Select(s => s.SheetInfo)) :
                        applicationClient.MoveSheets(bookName, sourceSheetInfo.Select(s => s.SheetInfo));

                    // The application chooses the target book itself, so the target workbook and
                    // its reporting document are resolved only after the copy or move returns its
                    // TargetBookName.
                    newWorkbookClient = applicationClient.GetContainerClient(result.TargetBookName);
                    (newDocument, _) = GetOrCreateDocument(newWorkbookClient, document, GetInstance(sourceBookInfo));
                    // The document name is set to the book name that the application reported.
                    newDocument.Name = result.TargetBookName;
                }
                else
                {
                    // We're copying/moving the sheets to a different book.
                    result = isCopy ?
                        applicationClient.CopySheets(bookName, sourceSheetInfo.Select(s => s.SheetInfo), newDocument.Name) :
                        applicationClient.MoveSheets(bookName, sourceSheetInfo.Select(s => s.SheetInfo), newDocument.Name);
                }

                // Each result pairs an original sheet key with its new name. The original key is
                // looked up in the source document so the model can map the sheet to its new
                // sheet.
                var sheetKeyPairs = result.SheetResults.Select(r => new CopyMoveSheetInfo(document.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName));

                // No target book location is passed here, so the target instance identity falls
                // back to the current instance.
                this.ExecuteCopyMoveAction(document, sheetKeyPairs, newDocument, sourceBookInfo, null, isCopy, false);
            });

            // The source book is activated first and the target second, so the target book ends up
            // active.
            applicationClient.GetContainerClient(bookName).Activate();
            newWorkbookClient?.Activate();

            TimingEventSource.Log.EventCompleted(EventType.SheetRename, actionId);
        }

        private void CopyMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo, bool isCopy)
        {
            if (sourceSheetInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(sourceSheetInfo));
            }

            if (targetBookInfo == null)
            {
                throw new ArgumentNullException(nameof(targetBookInfo));
            }

            var actionId = Guid.NewGuid().ToString();
            // The completed event is raised only after a normal return. An exception leaves this
            // timing event open.
            TimingEventSource.Log.EventStarted(EventType.SheetRename, actionId);

            // Only the first entry's book is used, so all entries are expected to come from the
            // same book.
            var sourceBookInfo = sourceSheetInfo.First().BookLocationInfo;
            var sourceBookName = sourceBookInfo.BookName;
            var sourceWorkbookClient = applicationClient.GetContainerClient(sourceBookName);

            var sourceDocument = documentManager.GetDocument(sourceWorkbookClient);
            var markTargetAsDirty = false;
            var toDifferentBook = false;

            IWorkbookClient targetWorkbookClient;
            Document targetDocument;
            // This uses an ordinal, case-sensitive comparison, unlike CanMove. Names that differ
            // only in case are treated as different books here.
            if (sourceBookName.Equals(targetBookInfo.BookName, StringComparison.Ordinal))
            {
                // Rearranging sheets in the same book
                targetWorkbookClient = sourceWorkbookClient;
                targetDocument = sourceDocument;
            }
            else
            {
                // Moving sheets to a different book
                toDifferentBook = true;
                targetWorkbookClient = applicationClient.GetContainerClient(targetBookInfo.BookName);
                (targetDocument, markTargetAsDirty) = GetOrCreateDocument(targetWorkbookClient, sourceDocument, GetInstance(sourceBookInfo));
            }

            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                var result = isCopy ?
                    applicationClient.CopySheets(sourceBookName, sourceSheetInfo.Select(s => s.SheetInfo), targetBookInfo.BookName) :
                    applicationClient.MoveSheets(sourceBookName, sourceSheetInfo.Select(s => s.SheetInfo), targetBookInfo.BookName);

                // A move inside the same book only reorders sheets. The model needs just a
                // Modified notification, not a sheet mapping.
                if (isCopy || toDifferentBook)
                {
                    // The mapping is built from sourceDocument even when the target is a different
                    // document, because the original keys belong to the source.
                    var sheetKeyPairs = result.SheetResults.Select(r => new CopyMoveSheetInfo(sourceDocument.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName));
                    this.ExecuteCopyMoveAction(sourceDocument, sheetKeyPairs, targetDocument, sourceBookInfo, targetBookInfo, isCopy, markTargetAsDirty);
                }
                else
                {
                    documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(sourceDocument, DocumentChangeType.Modified));
                }
            });

            // If this was copied/moved to a different book, activate the original book and then the target book.
            if (toDifferentBook)
            {
                applicationClient.GetContainerClient(sourceBookName).Activate();
                targetWorkbookClient.Activate();
            }

            TimingEventSource.Log.EventCompleted(EventType.SheetRename, actionId);
        }

        private void CopyMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo, bool isCopy)
        {
            if (sourceSheetInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(sourceSheetInfo));
            }

            if (beforeSheetInfo == null)
            {
                throw new ArgumentNullException(nameof(beforeSheetInfo));
            }

            var actionId = Guid.NewGuid().ToString();
            // The completed event is raised only after a normal return. An exception leaves this
            // timing event open.
            TimingEventSource.Log.EventStarted(EventType.SheetRename, actionId);

            // Only the first entry's book is used, so all entries are expected to come from the
            // same book.
            var sourceBookInfo = sourceSheetInfo.First().BookLocationInfo;
            var sourceBookName = sourceBookInfo.BookName;
            var sourceWorkbookClient = applicationClient.GetContainerClient(sourceBookName);

            var sourceDocument = documentManager.GetDocument(sourceWorkbookClient);
            var targetBookName = beforeSheetInfo.BookLocationInfo.BookName;
            var markTargetAsDirty = false;
            var toDifferentBook = false;

            IWorkbookClient targetWorkbookClient;
            Document targetDocument;
            // This uses an ordinal, case-sensitive comparison, unlike CanMove. Names that differ
            // only in case are treated as different books here.
            if (sourceBookName.Equals(targetBookName, StringComparison.Ordinal))
            {
                // Rearranging sheets in the same book
                targetWorkbookClient = sourceWorkbookClient;
                targetDocument = sourceDocument;
            }
            else
            {
                // Moving sheets to a different book
                toDifferentBook = true;
                targetWorkbookClient = applicationClient.GetContainerClient(targetBookName);
                (targetDocument, markTargetAsDirty) = GetOrCreateDocument(targetWorkbookClient, sourceDocument, GetInstance(sourceBookInfo));
            }

            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                // The sheets are inserted before the named sheet in the target book.
                var result = isCopy ?
                    applicationClient.CopySheets(sourceBookName, sourceSheetInfo.Select(s => s.SheetInfo), targetBookName, beforeSheetInfo.SheetInfo.SheetName) :
                    applicationClient.MoveSheets(sourceBookName, sourceSheetInfo.Select(s => s.SheetInfo), targetBookName, beforeSheetInfo.SheetInfo.SheetName);

                // A move inside the same book only reorders sheets, so it raises only a Modified
                // notification.
                if (isCopy || toDifferentBook)
                {
                    var sheetKeyPairs = result.SheetResults.Select(r => new CopyMoveSheetInfo(sourceDocument.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName));
                    this.ExecuteCopyMoveAction(sourceDocument, sheetKeyPairs, targetDocument, sourceBookInfo, beforeSheetInfo.BookLocationInfo, isCopy, markTargetAsDirty);
                }
                else
                {
                    documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(sourceDocument, DocumentChangeType.Modified));
                }
            });

            // If this was copied/moved to a different book, activate the original book and then the target book.
            if (toDifferentBook)
            {
                // The target is activated last so it is the book left in front.
                applicationClient.GetContainerClient(sourceBookName).Activate();
                targetWorkbookClient.Activate();
            }

            TimingEventSource.Log.EventCompleted(EventType.SheetRename, actionId);
        }


        /// <summary>
        /// Gets the reporting document based on the provided workbook client. If this document doesn't exist, creates it from the basedOn Document and the targetInstance.
        /// Also returns whether the document already existed.
        /// </summary>
        private (Document targetDocument, bool newDocument) GetOrCreateDocument(IWorkbookClient workbookClient, Document basedOn, DataInstance targetInstance)
        {
            // The second value returned is true when a document already existed for the workbook
            // and false when one is created here. Callers pass it on as markSheetsAsDirty.
            var document = documentManager.GetDocument(workbookClient);

            var newDocument = true;
            if (document == null)
            {
                // A new target document needs a report definition to clone, so a source without
                // one fails before anything is created in the target.
                var reportDefinition = basedOn.GetDefinition<ReportDocumentDefinition>();
                if (reportDefinition == null)
                {
                    throw new InvalidOperationException("The based on document should have a report document definition.");
                }
                document = documentManager.GetOrCreateDocument(workbookClient);
                // The definition is cloned without groups, so the target gets the report setup but
                // none of the source's groups.
                document.AddDefinition(reportDefinition.DeepCloneWithoutGroups());
                // The target workbook's data session is pointed at the source book's instance and
                // property values, so the copied sheets resolve against the same data.
                this.applicationSession.GetDataSession(workbookClient.Identity).SetNewInstance(targetInstance, targetInstance.PropertyValues);
                // Listeners hear about the new document before the sheets are copied into it.
                documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, DocumentChangeType.New));
                newDocument = false;
            }

            return (document, newDocument);
        }

        private void ExecuteCopyMoveAction(
            Document sourceDocument,
            IEnumerable<CopyMoveSheetInfo> copyMoveSheetInfo,
            Document targetDocument,
            BookLocationInfo sourceBookInfo,
            BookLocationInfo targetBookInfo,
            bool isCopy,
            bool markSheetsAsDirty)
        {
            // The action receives both instance identities, so it can handle sheets whose source
            // and target books use different data instances.
            var action = new CopyMoveSheetAction(
                this.applicationClient,
                this.documentManager,
                this.locationManager,
                copyMoveSheetInfo,
                sourceDocument,
                targetDocument,
                isCopy,
                this.GetInstanceIdentity(sourceBookInfo),
                this.GetInstanceIdentity(targetBookInfo),
                markSheetsAsDirty);

            action.Execute();
        }

        private bool RequiresInstanceConvert(BookLocationInfo sourceBookInfo, BookLocationInfo targetBookInfo)
        {
            var targetInstanceId = this.GetInstanceIdentity(targetBookInfo);
            // A null target identity never requires a convert. Otherwise any difference from the
            // source instance does. The source identity is taken from the book or the current
            // instance, so it is expected to be non-null here.
            return targetInstanceId != null && !this.GetInstanceIdentity(sourceBookInfo).Equals(targetInstanceId);
        }

        /// <summary>
        /// Gets the identity of the data instance that belongs to the book location.
        /// </summary>
        private Identity GetInstanceIdentity(BookLocationInfo targetBookInfo) => this.GetInstance(targetBookInfo).Id;

        /// <summary>
        /// Gets the data instance of the book location. Falls back to the current instance when there is no book location or the book is not a reporting workbook.
        /// </summary>
        private DataInstance GetInstance(BookLocationInfo bookLocationInfo)
        {
            // A null book location, as passed for the default-target overload, falls back to the
            // current instance.
            if (bookLocationInfo == null)
            {
                return this.applicationSession.CurrentInstance;
            }

            var workbookClient = this.applicationClient.GetContainerClient(bookLocationInfo.BookName);
            if (workbookClient.IsReportingWorkbook)
            {
                return this.applicationSession.GetDataSession(workbookClient.Identity).DataInstance;
            }

            return this.applicationSession.CurrentInstance;
        }
    }
}
