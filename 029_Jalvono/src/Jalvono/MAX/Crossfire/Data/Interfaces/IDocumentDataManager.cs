/*
 * Reads and updates per-document data keyed by DocumentContainerIdentity. This covers content
 * sections, the content document, the folio-changed flag and clearing a document. Calls can check
 * HasDocument before reading a container.
 */
using System.Collections.Generic;

using ElvaVio.OfficeConnect.Reporting.Clients;

using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Crossfire.Data.Document;

namespace Jalvono.MAX.Crossfire.Data.Interfaces {
    public interface IDocumentDataManager {
        void SetFolioChanged( DocumentContainerIdentity documentContainerId, bool value );

        ExcelDocumentData GetExcelDocumentData();

        /// <summary>
        /// The overload with no argument works on the active document, and the other takes a
        /// container id.
        /// </summary>
        ClientDesignSheetInfo GetActiveDesignSheetInfo();
        ClientDesignSheetInfo GetActiveDesignSheetInfo( DocumentContainerIdentity documentContainerId );

        void ClearDocument( DocumentContainerIdentity documentContainerId );
        ContentDocument GetContentDocument( DocumentContainerIdentity documentContainerId );
        void UpdateContentSection( DocumentContainerIdentity documentContainerId, ContentData data );
        List<ContentSection> GetContentSections( DocumentContainerIdentity documentContainerId );
        bool HasDocument( DocumentContainerIdentity documentContainerId );
    }
}
