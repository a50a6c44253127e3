/*
 * Word-side operations for Excel links and for review filtering. Every link call takes the
 * document container id and an INoteTagger and acts on the current selection. The filter methods
 * work in sequence: BuildPredefinedReviewFilter turns a predefined type into a
 * FilterParameterPackage. RunReviewFilter applies that package to a document and returns the
 * matching region keys.
 */
using System.Collections.Generic;

using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;

using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Data.Interfaces {
    public interface IWordApp {
        /// <summary>
        /// Starting a new link is the only link call that also needs the application settings
        /// client.
        /// </summary>
        void InitiateNewExcelLink(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, 
            IApplicationSettings applicationSettingsClient );
        void OpenLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);
        void UpdateLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);
        void ManageLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);
        /// <summary>
        /// Returns whether the current selection is an Excel-linked table, which can be checked
        /// before the open, update or manage calls.
        /// </summary>
        bool IsCurrentSelectionExcelLinkedTable( DocumentContainerIdentity documentContainerId, INoteTagger noteTagger );
        void UpdateLinks(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, UpdateLinkOptions value);
        void ShowLinkManager( DocumentContainerIdentity documentContainerId, INoteTagger noteTagger );

        FilterParameterPackage BuildPredefinedReviewFilter( PredefinedFilterType filterType );

        /// <summary>
        /// Returns region keys rather than content, so callers locate matches by sheet, cell and
        /// block.
        /// </summary>
        IEnumerable<IRegionKey> RunReviewFilter( DocumentContainerIdentity documentContainerId, FilterParameterPackage filterParameters );
        void ClearReviewFilterDefinition();

        void RefreshReviewFilter( DocumentContainerIdentity documentContainerId );
    }
}
