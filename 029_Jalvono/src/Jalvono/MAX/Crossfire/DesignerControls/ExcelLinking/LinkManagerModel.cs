using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Managers.DataProviders;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    /// <summary>
    /// The operations of the link manager on the links of one document: refreshing, breaking and
    /// re-pointing links, opening their sources and showing their destinations.
    /// </summary>
    public class LinkManagerModel : ILinkManagerModel
    {
        private readonly DocumentContainerIdentity documentContainerId;
        private readonly INoteTagger noteTagger;
        private readonly IApplicationSettings applicationSettings;

        public LinkManagerModel(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, IApplicationSettings applicationSettings)
        {
            this.documentContainerId = documentContainerId ?? throw new ArgumentNullException(nameof(documentContainerId));
            this.noteTagger = noteTagger ?? throw new ArgumentNullException(nameof(noteTagger));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        public bool TryUpdateSelectedLinks(IEnumerable<string> sourceIds, IEnumerable<string> blockIds, out IEnumerable<LinkedFolioDisplayInfo> results)
        {
            return WordControlsInteractionManager.TheMgr.TryUpdateSelectedLinks(this.documentContainerId, this.noteTagger, sourceIds, blockIds, out results);
        }

        /// <summary>
        /// Breaks the links of the blocks and returns the links that remain.
        /// </summary>
        public IEnumerable<LinkedFolioDisplayInfo> BreakExcelLink(IEnumerable<string> blockIds)
        {
            List<LinkedFolioInfo> remainingLinks = WordControlsInteractionManager.BreakExcelLink(this.documentContainerId, blockIds);
            LinkManagementProvider provider = this.CreateProvider();
            return provider.RemoveDeletedLinks(provider.TransformLinkInfoToLinkDisplay(remainingLinks));
        }

        /// <summary>
        /// Asks for another workbook and links the blocks to it; returns null when none is chosen.
        /// </summary>
        public IEnumerable<LinkedFolioDisplayInfo> ChangeSource(IEnumerable<string> blockIds)
        {
            LibraryObjectHeader header = null;
            if (!WordControlsInteractionManager.TheMgr.GetNewExcelLinkSource(ref header, this.applicationSettings))
            {
                return null;
            }

            return WordControlsInteractionManager.UpdateSourceInfo(this.documentContainerId, blockIds, header);
        }

        /// <summary>
        /// Opens the source workbook at the given location in Excel.
        /// </summary>
        public void OpenSource(Guid blockId, string location)
        {
            LinkManagementProvider.OpenFileInExcel(location);
        }

        /// <summary>
        /// Shows the destination of a link in the document: its table or its paragraph.
        /// </summary>
        public void HighlightDestination(Guid blockId, string location)
        {
            if (string.Equals(location, CrossfireLinkingLocation.Table.ToString(), StringComparison.Ordinal))
            {
                WordControlsInteractionManager.TheMgr.HighlightDestination(blockId);
            }
            else
            {
                WordControlsInteractionManager.TheMgr.HighlightDestinationParagraph(blockId);
            }
        }

        public void ChangeFormatting(Guid blockId, Guid linkFolioId, Guid sourceId, string newFormat)
        {
            this.CreateProvider().ChangeFormatting(blockId, linkFolioId, sourceId, newFormat);
        }

        public string GetStatusMessage(IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos)
        {
            return LinkManagementProvider.GetStatusMessage(linkedFolioDisplayInfos);
        }

        public Color GetStatusMessageColor(IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos)
        {
            return LinkManagementProvider.GetStatusMessageColor(linkedFolioDisplayInfos);
        }

        /// <summary>
        /// True when the current user may change the document as a whole.
        /// </summary>
        public bool DetermineDocumentCheckedOut()
        {
            return DocumentDataManager.TheMgr.AllowDocumentLevelOperations(this.documentContainerId);
        }

        /// <summary>
        /// True when the current user may change the section that holds the block.
        /// </summary>
        public bool DetermineSectionCheckedOut(Guid blockId)
        {
            return this.CreateProvider().IsSectionLockedForEditByCurrentUser(blockId);
        }

        private LinkManagementProvider CreateProvider()
        {
            return new LinkManagementProvider(this.documentContainerId) { CurrentNoteBlock = this.noteTagger };
        }
    }
}
