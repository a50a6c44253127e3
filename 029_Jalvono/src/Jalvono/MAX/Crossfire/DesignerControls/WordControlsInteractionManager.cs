/*
 * Manages the Word side of Excel linking and the folio review filter, working through the shared
 * DocumentData.MyDesignTemplate and the per-document WordDocumentData that
 * DocumentDataManager.TheMgr returns. Links are created by picking a workbook
 * (GetNewExcelLinkSource) and passing it to a LinkCreatorPresenter cached per document in
 * CreateLinkPanel; that presenter must exist before ApplyCrossfireLinkToSelectedRange can succeed
 * for the same document. UpdateLinks, TryUpdateSelectedLinks and
 * UpdateLinkedItemForCurrentSelection turn off screen updating, alerts, events and pagination, ask
 * to save first, run LinkManagementProvider.UpdateLinks under a cancellable progress form, and
 * restore every setting in finally. Selection-driven commands resolve the selected linked id
 * through GetCurrentlySelectedLinkedStringId and GetLinkedBlockId. RunReviewFilter stores the last
 * filter package so that RefreshReviewFilter can run it again until ClearReviewFilterDefinition
 * drops it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.ClientContracts.ExcelLinking;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.Data.Interfaces;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.FolioExport.Exporters;
using Jalvono.MAX.Crossfire.DesignerControls.ProgressControls;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using Resources = ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
using ElvaVio.OfficeConnect.Windows;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
    public class WordControlsInteractionManager : ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>, IWordApp, IWordControlsInteractionManager
    {
        /// <summary>
        /// One LinkCreatorPresenter per document container, created by CreateLinkPanel and reused
        /// on later calls for the same id; ApplyCrossfireLinkToSelectedRange returns false for an
        /// id with no entry here.
        /// </summary>
        private readonly Dictionary<DocumentContainerIdentity, LinkCreatorPresenter> linkCreatorPresenters = new Dictionary<DocumentContainerIdentity, LinkCreatorPresenter>();
        /// <summary>
        /// The package most recently run by RunReviewFilter; RefreshReviewFilter re-runs it, and
        /// ClearReviewFilterDefinition sets it back to null so that a refresh does nothing.
        /// </summary>
        private FilterParameterPackage lastUsedFilterParameterPackage;

        /// <summary>
        /// Gets the object containing the data and methods to manage
        /// drag and drop events.
        /// </summary>
        public DragDrop MyDragDrop { get; } = new DragDrop();

        public void BeginDragDrop(object data, string commandDescriptionType)
        {
            // The drag is started first, and the design template is then flagged as dragging
            // metadata so it can tell this drag apart from other drags.
            MyDragDrop.BeginDragDrop(data, commandDescriptionType);
            DocumentData.MyDesignTemplate.IsDraggingMetaData = true;
        }

        public void InitiateNewExcelLink(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, IApplicationSettings applicationSettingsClient)
        {
            // Stays null unless GetNewExcelLinkSource fills it, and the panel is built only when
            // that call returns true.
            LibraryObjectHeader source = null;
            if (GetNewExcelLinkSource(ref source, applicationSettingsClient))
            {
                CreateLinkPanel(documentContainerId, noteTagger, source);
            }
        }

        public bool GetNewExcelLinkSource(ref LibraryObjectHeader header, IApplicationSettings applicationSettingsClient)
        {
            // The resource string read here is passed to the file prompt as its second argument.
            string filter = StringResourceUtility.GetString("Jalvono.MAX.Crossfire.DesignerControls.ControlsInteractionManager.GetNewExcelLinkSourceDialogTitle");

            string selectedFile = PromptForOpenFileLocation(new ExcelDocumentProperties(), filter, applicationSettingsClient);

            // A null or empty result means the prompt gave no file, so the caller's header is left
            // untouched and no link is started.
            if (string.IsNullOrEmpty(selectedFile))
            {
                return false;
            }

            // Extensions are compared case-insensitively: "Book.XLSX" and "Book.xlsm" pass, while
            // "Book.xls" or "Book.csv" show the not-supported message and return false.
            if (!selectedFile.EndsWith(".xlsxai", StringComparison.OrdinalIgnoreCase)
                && !selectedFile.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)
                && !selectedFile.EndsWith(".xlsm", StringComparison.OrdinalIgnoreCase))
            {
                ApplicationMessageBox.Show(Resources.Strings.LinkingNotSupportedMessage);

                return false;
            }

            // The chosen path is split into folder and file name, for example "C:\Data\Book.xlsx"
            // gives location "C:\Data" and name "Book.xlsx", and the header is marked as a local
            // folio.
            header = new LibraryObjectHeader();
            header.ObjectRelativeLocation = Path.GetDirectoryName(selectedFile);
            header.ObjectName = Path.GetFileName(selectedFile);
            header.MyObjectType = ObjectType.LocalFolio;

            return true;
        }

        public void ShowLinkManager(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            // When no data is registered for the container, a newly created WordDocumentData is
            // used in place of null, so the link manager still opens.
            WordDocumentData myFolio = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId) ?? WordDocumentData.Create();

            IWordDesignTemplate designTemplate = DocumentData.MyDesignTemplate as IWordDesignTemplate;
            LinkManagementProvider linkManagementProvider = new LinkManagementProvider(documentContainerId) { CurrentNoteBlock = noteTagger };
            // Stored link info is turned into display rows, deleted links are filtered out, and
            // the result is shown as opened from the menu path.
            designTemplate.ShowLinkManager(CrossfireLinkingPath.Menu.ToString(), linkManagementProvider.RemoveDeletedLinks(linkManagementProvider.TransformLinkInfoToLinkDisplay(myFolio.MyFolioProperties.MyLinks.MyLinks)), noteTagger);
        }

        /// <summary>
        /// Builds the list of links to refresh from a clone of the document's links, so the stored
        /// FolioLinks are not changed by BuildLinks; with showErrorMessage set, an empty or missing
        /// result also shows the current-section error.
        /// </summary>
        private static FolioLinks DetermineLinksToUpdate(DocumentData document, UpdateLinkOptions value, bool showErrorMessage)
        {
            FolioLinks folioLinks = null;

            List<string> checkedBlockIds = new List<string>();

            bool isCurrentSection = false;
            bool isNaratives = false;
            bool isTables = false;

            // The current-section flag is always passed as true, and checkedBlockIds stays empty,
            // so the CheckedOut options set the same flags as their CurrentSection counterparts.
            isCurrentSection = true;

            // Both flags stay false for the All options, only isTables is set for the Tables
            // options and only isNaratives for the Naratives options; any other value keeps both
            // false, as for All.
            switch (value)
            {
                case UpdateLinkOptions.UpdateCurrentSectionAll:
                case UpdateLinkOptions.UpdateCheckedOutAll:
                    isNaratives = isTables = false;
                    break;
                case UpdateLinkOptions.UpdateCurrentSectionTables:
                case UpdateLinkOptions.UpdateCheckedOutTables:
                    isNaratives = false;
                    isTables = true;
                    break;
                case UpdateLinkOptions.UpdateCurrentSectionNaratives:
                case UpdateLinkOptions.UpdateCheckedOutNaratives:
                    isNaratives = true;
                    isTables = false;
                    break;
            }

            folioLinks = document.MyFolioProperties.MyLinks.Clone() as FolioLinks;
            folioLinks = folioLinks.BuildLinks(isCurrentSection, checkedBlockIds, isNaratives, isTables);

            // The possibly empty result is still returned, so callers must check for null or an
            // empty list themselves.
            if (folioLinks == null || folioLinks.MyLinks == null || folioLinks.MyLinks.Count == 0)
            {
                if (showErrorMessage)
                {
                    ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.CurrentSecErr"));
                }
            }

            return folioLinks;
        }

        /// <summary>
        /// Returns true when it is fine to go on updating links: either the document has no unsaved
        /// changes, or the user agreed to save and the save succeeded; a null template or a "No"
        /// answer returns false.
        /// </summary>
        private bool ConfirmSaveBeforeUpdateLinks(IDesignTemplate designTemplate)
        {
            if (designTemplate == null)
                return false;

            if (!designTemplate.WorkbookSaved)
            {
                if (ApplicationMessageBox.Show(Resources.Strings.WordConfirmSaveBeforeUpdateLinks, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return false;
                }

                // Callers turn events off before calling here, so events are turned back on for
                // the save, letting the before-save routing and the template's own save handling
                // run, and the previous value is restored in finally.
                bool previousIgnoreEvents;
                DocumentData.MyDesignTemplate.SetIgnoreEvents(false, out previousIgnoreEvents);
                try
                {
                    DesignerEventRouter.OnBeforeSave(this, EventArgs.Empty);
                    designTemplate.SaveDesignDocument();
                }
                catch (COMException ex)
                {
                    Logger.LogException(ex);
                    ApplicationMessageBox.Show(Resources.Strings.WordSaveErrorBeforeUpdateLinks);
                    return false;
                }
                finally
                {
                    DocumentData.MyDesignTemplate.SetIgnoreEvents(previousIgnoreEvents, out previousIgnoreEvents);
                }
            }

            return true;
        }

        public void UpdateLinks(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, UpdateLinkOptions value)
        {
            DocumentData myFolio = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            // Without document data there is nothing to update, so the current-section error is
            // shown before any template setting is changed.
            if (myFolio == null)
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.CurrentSecErr"));
                return;
            }

            // Each setting's previous value is captured so that finally can put it back whether
            // the method completes, returns early or throws.
            bool bPreviousScreenUpdating;
            DocumentData.MyDesignTemplate.SetScreenUpdating(false, out bPreviousScreenUpdating);
            bool bPreviousDisplayAlerts;
            DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out bPreviousDisplayAlerts);
            bool bPreviousIgnoreEvents;
            DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out bPreviousIgnoreEvents);
            bool bPreviousPagination;
            DocumentData.MyDesignTemplate.SetPagination(false, out bPreviousPagination);

            try
            {
                IWordDesignTemplate designTemplate = DocumentData.MyDesignTemplate as IWordDesignTemplate;
                // Any open link manager is closed before updating, and a new one is shown with the
                // results when the update succeeds.
                designTemplate.CloseLinkManager();

                if (!ConfirmSaveBeforeUpdateLinks(designTemplate))
                {
                    return;
                }

                bool bIsSuccess = false;
                LinkManagementProvider linkManagementProvider;
                List<LinkUpdateInfo> linkUpdateInfo;
                // The progress form is disposed when this block ends, including on the early
                // return when there are no links to update.
                using (ProgressFormWithCancel progressFormModal = new ProgressFormWithCancel())
                {
                    progressFormModal.CancelRichFormWaitHandler += statusForm_CancelRichFormWaitHandler;
                    progressFormModal.Show(ApplicationMessageBox.DefaultOwner);

                    linkManagementProvider = new LinkManagementProvider(documentContainerId) { CurrentNoteBlock = noteTagger };
                    var exporter = new WordExporter();
                    // showErrorMessage is true, so the user has already been told when no links
                    // match and the early return below needs no message of its own.
                    var links = DetermineLinksToUpdate(myFolio, value, true);
                    if (links == null || links.MyLinks.Count == 0)
                    {
                        return;
                    }

                    linkUpdateInfo = linkManagementProvider.UpdateLinks(progressFormModal.CancellationTokenSource.Token, progressFormModal, links.MyLinks, exporter);
                    // A cancelled update counts as a failure, so the link manager is reopened only
                    // when the user let the update run to the end.
                    bIsSuccess = !progressFormModal.CancellationTokenSource.IsCancellationRequested;
                }
                if (bIsSuccess && linkUpdateInfo != null)
                {
                    designTemplate.ShowLinkManager(CrossfireLinkingPath.Menu.ToString(), linkManagementProvider.RemoveDeletedLinks(linkManagementProvider.TransformLinkUpdateToLinkDisplay(linkUpdateInfo)), noteTagger, linkManagementProvider.GetStatusMessage(), linkManagementProvider.GetStatusMessageColor());
                }
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex, ex.Message);

                ApplicationMessageBox.Show(ex.Message);
            }
            finally
            {
                // Settings are restored to the captured values: pagination first, then screen
                // updating, display alerts and finally event handling.
                DocumentData.MyDesignTemplate.SetPagination(bPreviousPagination, out bPreviousPagination);
                DocumentData.MyDesignTemplate.SetScreenUpdating(bPreviousScreenUpdating, out bPreviousScreenUpdating);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(bPreviousDisplayAlerts, out bPreviousDisplayAlerts);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(bPreviousIgnoreEvents, out bPreviousIgnoreEvents);
            }
            // This runs after a completed update or a handled exception, but not after the early
            // returns inside try, which leave the method once finally has run.
            GC.Collect();
        }

        public void OpenLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            // Resolves the selection to the source workbook's header; null covers no linked
            // selection, no document data and an unknown id alike, and all of these show the same
            // message.
            var item = GetLinkedItemForSelection(documentContainerId, noteTagger);
            if (item != null)
            {
                OpenLinkedExcelItem(item);
            }
            else
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.UnableToOpenSource"));
            }
        }

        public void HighlightDestination(Guid blockId)
        {
            IDesignTemplate designTemplate = DocumentData.MyDesignTemplate;
            // Forwards the block id to the shared design template, which does the highlighting.
            designTemplate.HighlightDestination(blockId);
        }

        public void HighlightDestinationParagraph(Guid blockId)
        {
            IDesignTemplate designTemplate = DocumentData.MyDesignTemplate;
            // Same as HighlightDestination, but uses the template's paragraph variant for the
            // block.
            designTemplate.HighlightDestinationParagraph(blockId);
        }

        /// <summary>
        /// Removes the Word destination of each given block from its link and returns the
        /// document's whole remaining link list, not just the changed entries.
        /// </summary>
        public static List<LinkedFolioInfo> BreakExcelLink(DocumentContainerIdentity documentContainerId, IEnumerable<string> blockIds)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException("documentContainerId");
            }

            if (blockIds == null)
            {
                throw new ArgumentNullException("blockIds");
            }

            WordDocumentData document = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            foreach (string blockId in blockIds)
            {
                LinkedFolioInfo linkInfoToUpdate;
                // Each block id must be a GUID string, because new Guid throws FormatException for
                // any other text; ids with no matching link are skipped.
                document.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(new Guid(blockId), out linkInfoToUpdate);
                if (linkInfoToUpdate != null)
                {
                    // SingleOrDefault throws if more than one destination of the link matches the
                    // block id, and the match is cast to the Word destination type.
                    DestinationWordLinkDetail destination = (DestinationWordLinkDetail)linkInfoToUpdate.DestinationLinks.SingleOrDefault(a => a.Found(blockId));
                    if (destination != null)
                    {
                        document.MyFolioProperties.MyLinks.DeleteLink(destination.MyBlockId, linkInfoToUpdate.MyId);
                    }
                }
            }

            // The document is marked unsaved so that the removed links are kept only if the user
            // saves.
            DocumentData.MyDesignTemplate.SetDocumentSaved(documentContainerId, false);

            return document.MyFolioProperties.MyLinks.MyLinks;
        }

        /// <summary>
        /// Points the links of the given blocks at a new source workbook and returns display rows
        /// for just the links that were found.
        /// </summary>
        public static List<LinkedFolioDisplayInfo> UpdateSourceInfo(DocumentContainerIdentity documentContainerId, IEnumerable<string> blockIds, LibraryObjectHeader header)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException("documentContainerId");
            }

            if (blockIds == null)
            {
                throw new ArgumentNullException("blockIds");
            }

            if (header == null)
            {
                throw new ArgumentNullException("header");
            }

            WordDocumentData document = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            LinkManagementProvider linkManagementProvider = new LinkManagementProvider(documentContainerId);
            FolioLinks folioLinks = new FolioLinks();
            // For a local folio the header's folder is turned into a UNC path; the caller's header
            // object itself is changed, and every updated link shares that same instance.
            if (header.MyObjectType == ObjectType.LocalFolio)
            {
                header.ObjectRelativeLocation = ShareCollection.PathToUnc(header.ObjectRelativeLocation);
            }

            foreach (string blockId in blockIds)
            {
                // The header is written through by block id first; the link info is then fetched
                // again so that it can be collected for the returned display list.
                document.MyFolioProperties.MyLinks.UpdateHeaderByBlockId(new Guid(blockId), header);

                LinkedFolioInfo linkInfoToUpdate;
                document.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(new Guid(blockId), out linkInfoToUpdate);
                if (linkInfoToUpdate != null)
                {
                    // The list is created only once a block matches, so MyLinks stays null when no
                    // block id has a link.
                    if (folioLinks.MyLinks == null)
                    {
                        folioLinks.MyLinks = new List<LinkedFolioInfo>();
                    }

                    linkInfoToUpdate.MyHeader = header;
                    folioLinks.MyLinks.Add(linkInfoToUpdate);
                }
            }

            DocumentData.MyDesignTemplate.SetDocumentSaved(documentContainerId, false);

            return linkManagementProvider.TransformLinkInfoToLinkDisplay(folioLinks.MyLinks);
        }

        /// <summary>
        /// Refreshes only the destinations named in blockIds for the links named in sourceIds,
        /// merging links that share a header into one entry; returns true only when the update ran
        /// to the end and produced display rows.
        /// </summary>
        public bool TryUpdateSelectedLinks(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, IEnumerable<string> sourceIds, IEnumerable<string> blockIds, out IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException("documentContainerId");
            }

            if (noteTagger == null)
            {
                throw new ArgumentNullException("noteTagger");
            }

            if (sourceIds == null)
            {
                throw new ArgumentNullException("sourceIds");
            }

            if (blockIds == null)
            {
                throw new ArgumentNullException("blockIds");
            }

            bool bPreviousScreenUpdating;
            DocumentData.MyDesignTemplate.SetScreenUpdating(false, out bPreviousScreenUpdating);
            bool bPreviousDisplayAlerts;
            DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out bPreviousDisplayAlerts);
            bool bPreviousIgnoreEvents;
            DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out bPreviousIgnoreEvents);
            bool bPreviousPagination;
            DocumentData.MyDesignTemplate.SetPagination(false, out bPreviousPagination);

            // Set before try so that the out parameter has a value on every early return and after
            // a handled exception, each of which leads to false.
            linkedFolioDisplayInfos = null;

            try
            {
                // Uses the shared template directly, so a decline or a failed save ends the method
                // before any link is looked up.
                if (!ConfirmSaveBeforeUpdateLinks(DocumentData.MyDesignTemplate))
                {
                    return false;
                }

                WordDocumentData document = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
                if (document == null)
                {
                    return false;
                }

                var linkManagementProvider = new LinkManagementProvider(documentContainerId);
                linkManagementProvider.CurrentNoteBlock = noteTagger;
                WordExporter exporter = new WordExporter();
                FolioLinks folioLinks = new FolioLinks();
                // Example: sources A and B both use header H, A targets blocks b1 and b2, B
                // targets b3, and blockIds is {b1, b3}. A has no entry yet, so b2 is pruned and A
                // is added with b1; B finds A's entry, adds b3 and B's source links to it, giving
                // one entry for H with b1 and b3.
                foreach (string sourceId in sourceIds)
                {
                    LinkedFolioInfo linkInfoToUpdate;
                    document.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateBySourceId(new Guid(sourceId), out linkInfoToUpdate);
                    if (linkInfoToUpdate != null)
                    {
                        if (folioLinks.MyLinks == null)
                        {
                            folioLinks.MyLinks = new List<LinkedFolioInfo>();
                        }

                        // Entries are matched by comparing headers with ==, and SingleOrDefault
                        // throws if two collected entries match; the merge keeps at most one entry
                        // per header.
                        var existingLinkInfo = folioLinks.MyLinks.SingleOrDefault(a => a.MyHeader == linkInfoToUpdate.MyHeader);

                        if (existingLinkInfo != null)
                        {
                            // remove so we can merge changes and re-add
                            folioLinks.MyLinks.Remove(existingLinkInfo);

                            // add all the destinations that we need to updated and from the same source and controller file
                            foreach (DestinationLinkDetailBase destinationLinkDetailBase in linkInfoToUpdate.DestinationLinks)
                            {
                                // Each destination is cast to the Word type, so the block ids are
                                // compared as strings with the ids the caller passed.
                                if (blockIds.Contains(((DestinationWordLinkDetail)destinationLinkDetailBase).MyBlockId))
                                {
                                    // The Contains checks keep the same destination or source from
                                    // being added twice when several source ids lead to
                                    // overlapping link data.
                                    if (!existingLinkInfo.DestinationLinks.Contains(destinationLinkDetailBase))
                                    {
                                        existingLinkInfo.DestinationLinks.Add(destinationLinkDetailBase);
                                    }
                                }
                            }

                            // pass along the source info since it contains the information for each worksheet
                            foreach (SourceLinkDetailBase sourceLinkDetailBase in linkInfoToUpdate.SourceLinks)
                            {
                                if (!existingLinkInfo.SourceLinks.Contains(sourceLinkDetailBase))
                                {
                                    existingLinkInfo.SourceLinks.Add(sourceLinkDetailBase);
                                }
                            }

                            folioLinks.MyLinks.Add(existingLinkInfo);
                        }
                        else
                        {
                            // remove all destinations we aren't going to update since we're sending through each header individually
                            List<DestinationLinkDetailBase> destinationsToRemoveFromCurrentHeaderList = new List<DestinationLinkDetailBase>();
                            foreach (DestinationLinkDetailBase destinationLinkDetailBase in linkInfoToUpdate.DestinationLinks)
                            {
                                if (!blockIds.Contains(((DestinationWordLinkDetail)destinationLinkDetailBase).MyBlockId))
                                {
                                    destinationsToRemoveFromCurrentHeaderList.Add(destinationLinkDetailBase);
                                }
                            }

                            foreach (DestinationLinkDetailBase destinationLinkDetailBase in destinationsToRemoveFromCurrentHeaderList)
                            {
                                linkInfoToUpdate.DestinationLinks.Remove(destinationLinkDetailBase);
                            }

                            folioLinks.MyLinks.Add(linkInfoToUpdate);
                        }
                    }
                }

                using (ProgressFormWithCancel progressFormModal = new ProgressFormWithCancel())
                {
                    // Kept on top so that the progress window stays visible above the document
                    // while the update runs.
                    progressFormModal.TopMost = true;
                    progressFormModal.CancelRichFormWaitHandler += statusForm_CancelRichFormWaitHandler;
                    progressFormModal.Show(ApplicationMessageBox.DefaultOwner);

                    var linkUpdateInfo = linkManagementProvider.UpdateLinks(progressFormModal.CancellationTokenSource.Token, progressFormModal, folioLinks.MyLinks, exporter);
                    // If the user confirmed cancel, no display rows are produced and the method
                    // returns false.
                    bool bIsSuccess = !progressFormModal.CancellationTokenSource.IsCancellationRequested;

                    if (bIsSuccess && linkUpdateInfo != null)
                    {
                        linkedFolioDisplayInfos = linkManagementProvider.TransformLinkUpdateToLinkDisplay(linkUpdateInfo);
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex, ex.Message);

                ApplicationMessageBox.Show(ex.Message);
            }
            finally
            {
                DocumentData.MyDesignTemplate.SetPagination(bPreviousPagination, out bPreviousPagination);
                DocumentData.MyDesignTemplate.SetScreenUpdating(bPreviousScreenUpdating, out bPreviousScreenUpdating);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(bPreviousDisplayAlerts, out bPreviousDisplayAlerts);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(bPreviousIgnoreEvents, out bPreviousIgnoreEvents);
            }

            // The result reflects only whether display rows were produced: a declined save,
            // missing document, cancel or handled exception all give false.
            return linkedFolioDisplayInfos != null;
        }

        /// <summary>
        /// Shown when cancel is requested on a progress form; it returns true only when the user
        /// answers Yes to the cancel confirmation.
        /// </summary>
        bool statusForm_CancelRichFormWaitHandler(object sender, EventArgs e)
        {
            return ApplicationMessageBox.Show(Resources.Strings.WordConfirmCancelUpdateLinks, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        /// <summary>
        /// Returns true when the selection resolves to a linked id that the document's links know
        /// about; this can be a block id or a table cell's cache id from GetLinkedBlockId.
        /// </summary>
        public bool IsCurrentSelectionExcelLinkedTable(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            string id = GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);

            WordDocumentData document = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            // The document is fetched before the null id check, but both a missing id and a
            // missing document lead to false.
            if (id == null || document == null)
            {
                return false;
            }
            LinkedFolioInfo linkInfoToUpdate;
            if (!document.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdate(id, out linkInfoToUpdate))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the link manager showing only the link of the selected block, marked as coming
        /// from the right-click path.
        /// </summary>
        public void ManageLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            // The selected id is parsed as a GUID below, so a non-GUID id returned for a table
            // cell would throw there.
            string blockId = GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);

            if (blockId == null)
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedManager"));
                return;
            }

            IWordDesignTemplate designTemplate = DocumentData.MyDesignTemplate as IWordDesignTemplate;
            // Closed before the lookup, so the old link manager is gone even when the lookup fails
            // and only a message is shown.
            designTemplate.CloseLinkManager();

            WordDocumentData document = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            LinkManagementProvider linkManagementProvider = new LinkManagementProvider(documentContainerId);
            List<LinkedFolioInfo> linksToShow = new List<LinkedFolioInfo>();
            LinkedFolioInfo linkInfoToUpdate;
            if (document == null || !document.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(new Guid(blockId), out linkInfoToUpdate))
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedManager"));
                return;
            }

            // Unlike ShowLinkManager, the single link is shown without the deleted-link filtering
            // step.
            linksToShow.Add(linkInfoToUpdate);

            designTemplate.ShowLinkManager(CrossfireLinkingPath.RightMouseClick.ToString(), linkManagementProvider.TransformLinkInfoToLinkDisplay(new List<LinkedFolioInfo>(linksToShow)), noteTagger);
        }

        /// <summary>
        /// Refreshes only the link of the selected block after a save check, warning first when the
        /// same source range is used by more than one link.
        /// </summary>
        public void UpdateLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            string blockId = GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);

            if (blockId == null)
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedInfo"));
                return;
            }

            bool bPreviousScreenUpdating;
            DocumentData.MyDesignTemplate.SetScreenUpdating(false, out bPreviousScreenUpdating);
            bool bPreviousDisplayAlerts;
            DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out bPreviousDisplayAlerts);
            bool bPreviousIgnoreEvents;
            DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out bPreviousIgnoreEvents);
            bool bPreviousPagination;
            DocumentData.MyDesignTemplate.SetPagination(false, out bPreviousPagination);

            try
            {
                IWordDesignTemplate designTemplate = DocumentData.MyDesignTemplate as IWordDesignTemplate;

                // Here the save check happens before the link manager is closed, so declining
                // leaves any open manager in place.
                if (!ConfirmSaveBeforeUpdateLinks(designTemplate))
                {
                    return;
                }

                LinkManagementProvider linkManagementProvider = new LinkManagementProvider(documentContainerId);
                linkManagementProvider.CurrentNoteBlock = noteTagger;
                WordExporter exporter = new WordExporter();

                designTemplate.CloseLinkManager();

                using (ProgressFormWithCancel progressFormModal = new ProgressFormWithCancel())
                {
                    progressFormModal.CancelRichFormWaitHandler += statusForm_CancelRichFormWaitHandler;
                    progressFormModal.Show(ApplicationMessageBox.DefaultOwner);

                    WordDocumentData document = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
                    LinkedFolioInfo linkInfoToUpdate;
                    // A missing document or a block with no link shows the no-link message; the
                    // early return still disposes the progress form and restores settings in
                    // finally.
                    if (document == null || !document.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(new Guid(blockId), out linkInfoToUpdate))
                    {
                        ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedInfo"));
                        return;
                    }

                    if (linkInfoToUpdate.SourceLinks.Count == 0)
                    {
                        // An empty source list is raised as an exception, which the catch below
                        // turns into a message with the same text.
                        throw new Exception(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedInfo"));
                    }

                    // The first source link is taken as the Excel source, and its range name is
                    // used to count how many links share that range.
                    SourceExcelLinkDetail sourceExcelLinkDetail = (SourceExcelLinkDetail)linkInfoToUpdate.SourceLinks[0];

                    string rangeName = sourceExcelLinkDetail.MyRangeName;

                    // Invalid links are removed before counting, so that stale entries don't raise
                    // the shared-range warning.
                    linkManagementProvider.RemoveInvalidFolioPropertyLinks();
                    const int count = 1;
                    int multipleCount = document.MyFolioProperties.MyLinks.RangeInUseCount(rangeName);
                    // With count at 1, the warning appears once two or more links use the range;
                    // answering No stops before anything is updated.
                    if (multipleCount > count)
                    {
                        if (ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.MultipleSameLinksWarning"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        {
                            return;
                        }
                    }

                    var links = new List<LinkedFolioInfo>();
                    links.Add(linkInfoToUpdate);
                    // The returned update info is not used here; errors are read back through
                    // HasErrors after the call.
                    linkManagementProvider.UpdateLinks(progressFormModal.CancellationTokenSource.Token, progressFormModal, links, exporter);

                    string errorMessage;
                    // Errors are reported only when the update was not cancelled.
                    if (!progressFormModal.CancellationTokenSource.IsCancellationRequested && linkManagementProvider.HasErrors(out errorMessage))
                    {
                        ApplicationMessageBox.Show(errorMessage);
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex, ex.Message);

                ApplicationMessageBox.Show(ex.Message);
            }
            finally
            {
                DocumentData.MyDesignTemplate.SetPagination(bPreviousPagination, out bPreviousPagination);
                DocumentData.MyDesignTemplate.SetScreenUpdating(bPreviousScreenUpdating, out bPreviousScreenUpdating);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(bPreviousDisplayAlerts, out bPreviousDisplayAlerts);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(bPreviousIgnoreEvents, out bPreviousIgnoreEvents);
            }
        }

        /// <summary>
        /// Opens the linked workbook in Excel when its header is not a dynamic folio and its name
        /// does not end in ".xlsxai"; for the other headers nothing is opened and no message is
        /// shown.
        /// </summary>
        private void OpenLinkedExcelItem(LibraryObjectHeader header)
        {
            try
            {
                OpenFileRequest request = new OpenFileRequest();
                request.FiletoOpen = header;

                if (header.MyObjectType != ObjectType.DynamicFolio && !header.ObjectName.EndsWith(".xlsxai", StringComparison.OrdinalIgnoreCase))
                {
                    string location = header.GetObjectLocation();

                    LinkManagementProvider.OpenFileInExcel(location);
                }
            }
            catch (ApplicationException ex)
            {
                ApplicationMessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                ApplicationMessageBox.Show(Resources.Strings.OpenLinkedFileException + ex.Message);
            }
        }

        /// <summary>
        /// Resolves the current selection to the header of its source workbook, or null when
        /// nothing linked is selected or the document has no data.
        /// </summary>
        private static LibraryObjectHeader GetLinkedItemForSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            string id = GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);
            if (id != null)
            {
                WordDocumentData document = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
                if (document == null)
                {
                    return null;
                }

                return document.MyFolioProperties.MyLinks.GetSourceHeader(id);
            }

            return null;
        }

        /// <summary>
        /// Returns the detail block under the first selected region, using the shared design
        /// template; null when nothing is selected, noteTagger is null or the block id is unknown.
        /// </summary>
        internal static DetailBlock GetCurrentlySelectedDetailBlock(INoteTagger noteTagger)
        {
            TemplateRegion templateRegion = DocumentData.MyDesignTemplate.GetSelectedTemplateRegion();
            // When templateRegion is null the lifted comparison gives false, so a missing region
            // and an empty region list are handled the same way.
            if (templateRegion?.MyRegions.Count > 0 && noteTagger != null)
            {
                string noteBlockId = templateRegion.MyRegions[0].BlockKey.DetailBlockId;
                if (!string.IsNullOrEmpty(noteBlockId) && noteTagger.GetNoteblockInfo().DetailLevelBlocks.TryGetValue(noteBlockId, out var block))
                    return block;
            }

            return null;
        }

        /// <summary>
        /// Checks the current selection to see if it is attached to a note block that has an excel link id
        /// </summary>
        /// <returns>the linked id if excel linked, null if not</returns>
        public static string GetCurrentlySelectedLinkedStringId(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            // Unlike GetCurrentlySelectedDetailBlock, the selection is read from this document's
            // own template, and a missing document gives null through the null-conditional chain.
            WordDocumentData document = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);

            TemplateRegion templateRegion = document?.DesignTemplate.GetSelectedTemplateRegion();
            if (templateRegion?.MyRegions.Count > 0 && noteTagger != null)
            {
                // Only the first selected region is checked, so a multi-region selection is judged
                // by its first region alone.
                return GetLinkedBlockId(documentContainerId, noteTagger, templateRegion.MyRegions[0].BlockKey);
            }

            return null;
        }

        /// <summary>
        /// Checks the note block to see if it has an excel link id
        /// </summary>
        private static string GetLinkedBlockId(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, DetailBlockKey blockKey)
        {
            // check the notes block first
            string noteBlockId = blockKey.DetailBlockId;
            DetailBlock block;
            // An empty key or an unknown note block skips both checks below and returns null.
            if (!string.IsNullOrEmpty(noteBlockId) && noteTagger.MyNoteblockInfo.DetailLevelBlocks.TryGetValue(noteBlockId, out block))
            {
                if (!string.IsNullOrEmpty(block.MyNuggetFolioCache?.ExcelLinkId))
                {
                    var wordDoc = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
                    // A block-level link id counts only when the document's links accept the block
                    // id; a null document gives false through the null coalescing.
                    if (wordDoc?.MyFolioProperties.MyLinks.IsValidBlockId(block.BlockId) ?? false)
                    {
                        return block.BlockId;
                    }
                }

                // A block whose own link id is missing or not valid is checked again at cell level
                // when it is a table.
                DetailTable detailTable = block as DetailTable;
                if (detailTable != null)
                {
                    // now we go into the table to see if the cache was an Excel Link
                    DocumentNuggetFolioCache nuggetFolioCache;
                    // The cell address from the selection picks the cell's cache; a linked cell
                    // returns the cache's id, not the block id, and is not checked against the
                    // document's links.
                    if (detailTable.TryGetNuggetFolioCache(blockKey.DetailCellAddress, out nuggetFolioCache))
                    {
                        if (!string.IsNullOrEmpty(nuggetFolioCache?.ExcelLinkId))
                        {
                            return nuggetFolioCache.Id.ToString();
                        }
                    }
                }
            }

            return null;
        }

        protected override void OnFolioOpened()
        {
            // Once base handling has run, the Excel links tab is brought forward if the task pane
            // control exists.
            base.OnFolioOpened();
            TabbedPaneHostControl taskPaneControl = GetTaskPaneControl();
            taskPaneControl?.SelectExcelLinksTab();
        }

        /// <summary>
        /// Makes sure a link presenter exists for the document, shows the Excel links tab and pane,
        /// and asks the presenter to add a link for the chosen workbook.
        /// </summary>
        private void CreateLinkPanel(DocumentContainerIdentity id, INoteTagger noteTagger, LibraryObjectHeader header)
        {
            TabbedPaneHostControl taskPaneControl = GetTaskPaneControl();
            // Read before the null check through the null-conditional, so a missing pane gives a
            // null view model here instead of an exception, and the method then logs and returns.
            ExcelLinksViewModel linkhandlerviewmodel = taskPaneControl?.TabbedPaneViewModel.ExcelLinksViewModel;
            if (taskPaneControl == null)
            {
                Logger.WriteWarning("Can't create LinkPanel because this.TaskPaneControl is not available.");
                return;
            }

            if (!this.linkCreatorPresenters.ContainsKey(id))
            {
                // The provider takes noteTagger only when the presenter is first created; later
                // calls for the same id reuse this provider and its tagger.
                var linkProvider = new LinkManagementProvider(id) { CurrentNoteBlock = noteTagger, MyWordExporter = new WordExporter(), LinkUpdateInfos = new List<LinkUpdateInfo>()};
                var linkCreatorPresenter = new ExcelLinking.LinkCreatorPresenter(linkProvider);
                this.linkCreatorPresenters[id] = linkCreatorPresenter;
                
                // The presenter and the view model are wired both ways: the view's link manager
                // points at the presenter, and the presenter's panel view is the view model.
                linkhandlerviewmodel.ExcelLinkManager.MyPresenter = linkCreatorPresenter;
                linkCreatorPresenter.PanelView = taskPaneControl.TabbedPaneViewModel.ExcelLinksViewModel;
            }
            
            // The Excel links tab is brought forward, and the pane shown, whether the presenter was
            // new or reused.
            taskPaneControl.SelectExcelLinksTab();
            (DocumentData.MyDesignTemplate as ICrossfireTaskPaneUI)?.SetTaskPaneVisibility(id, TaskPaneVisibility.Visible);

            // this operation either success or we end up with an error message
            if (!linkCreatorPresenters[id].TryAddLink(header, out string errorMessage))
            {
                ApplicationMessageBox.Show(errorMessage);
            }
        }

        /// <summary>
        /// Applies a Crossfire link from the dragged range to the current selection.
        /// </summary>
        /// <param name="id">The document identifier containing the session.</param>
        /// <param name="draggedItem">The dragged item.</param>
        /// <param name="path">The path the link is coming from.</param>
        /// <param name="isFromTaggingParagraph">is from tagging paragraph</param>
        public bool ApplyCrossfireLinkToSelectedRange(DocumentContainerIdentity id, CrossfireLinkTreeItem draggedItem, CrossfireLinkingDragDropPath path, bool isFromTaggingParagraph)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (draggedItem == null || 
                draggedItem.MyType != CrossfireLinkTreeItem.NodeType.Range ||
                !draggedItem.MyRangeInfo.IsCellLevel)
            {
                return false;
            }

            if (linkCreatorPresenters.TryGetValue(id, out ExcelLinking.LinkCreatorPresenter presenter))
            {
                return presenter.ApplyRangeName(draggedItem.MyHeader, draggedItem.MyRangeInfo, true, path, draggedItem.MyPassword, isFromTaggingParagraph);
            }

            return false;
        }

        public FilterParameterPackage BuildPredefinedReviewFilter(PredefinedFilterType filterType)
        {
            // The wait cursor stays up while the package is built, and CursorHelper's disposal at
            // the end of the using ends it.
            using (new CursorHelper(Cursors.WaitCursor))
            {
                // Empty section name and id mean no section filter is added and SectionId is left
                // empty, so only the predefined type is set.
                return CreatePredefinedFilterPackage(filterType, string.Empty, string.Empty);
            }
        }

        public void ClearReviewFilterDefinition()
        {
            lastUsedFilterParameterPackage = null;
            FolioReviewViewModel folioReviewViewModel = GetTaskPaneControl()?.TabbedPaneViewModel.FolioReviewViewModel;
            folioReviewViewModel?.ClearFilterDefinition();
        }

        public void RefreshReviewFilter(DocumentContainerIdentity documentContainerId)
        {
            if (lastUsedFilterParameterPackage != null)
            {
                RunReviewFilter(documentContainerId, lastUsedFilterParameterPackage);
            }
        }

        public static FilterParameterPackage CreatePredefinedFilterPackage(
            PredefinedFilterType filterType, string contentSectionName, string sectionId)
        {
            // Bundles the arguments into a request so that both overloads go through the same
            // building code.
            var request = new CreatePredefinedFilterRequest {FilterType = filterType, ContentSectionName = contentSectionName, SectionId = sectionId};
            return CreatePredefinedFilterPackage(request);
        }

        public static FilterParameterPackage CreatePredefinedFilterPackage(
            CreatePredefinedFilterRequest request)
        {
            var filterPackage = new FilterParameterPackage();
            var filterType = request.FilterType;
            filterPackage.PredefinedFilterType = filterType;

            // A section filter is added only when a section name is given; for example, "Notes"
            // adds a single filter with Section Equals "Notes", joined with And.
            if (!String.IsNullOrEmpty(request.ContentSectionName))
            {
                filterPackage.Filters.Add(new FilterParameter<ReviewFilterField>(
                                                                                      new Guid(), 
                                                                                      ConditionalOperatorType.And, 
                                                                                      ReviewFilterField.Section, 
                                                                                      FilterOperatorType.Equals, 
                                                                                      request.ContentSectionName));
            }

            filterPackage.SectionId = request.SectionId;
            return filterPackage;
        }

        public IEnumerable<IRegionKey> RunReviewFilter(DocumentContainerIdentity documentContainerId, FilterParameterPackage filterParameters)
        {
            // The same comparer type is passed twice to the explorer item query, once for each
            // comparer parameter.
            IEnumerable<IExplorerItem> reviewNodes = DocumentDataManager.TheMgr.GetExplorerItems(documentContainerId, 
                                                                                                 filterParameters, 
                                                                                                 new ExplorerComparer(), 
                                                                                                 new ExplorerComparer());

            // Stored before the view is updated so that RefreshReviewFilter can run the same
            // filter again later.
            lastUsedFilterParameterPackage = filterParameters;
            FolioReviewViewModel folioReviewViewModel = GetTaskPaneControl()?.TabbedPaneViewModel.FolioReviewViewModel;
            folioReviewViewModel?.SetReviewFilter(reviewNodes);
            SelectFolioReviewTab();
            // The region keys are copied into a list, so the caller gets a fixed result and not a
            // lazy query.
            return reviewNodes.Select(i => i.RegionKey).ToList();
        }

        public override void SelectFolioReviewTab()
        {
            // Does nothing when no task pane control is available.
            GetTaskPaneControl()?.SelectFolioReviewTab();
        }
    }
}
