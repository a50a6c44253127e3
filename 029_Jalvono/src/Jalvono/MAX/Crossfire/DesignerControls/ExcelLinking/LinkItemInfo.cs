/*
 * Pairs a link tree node with the identity of a document container. The constructor throws
 * ArgumentNullException if either argument is null.
 */
using ElvaVio.OfficeConnect.Reporting.Clients;
using System;
namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class LinkItemInfo
    {
        public LinkItemInfo(CrossfireLinkTreeItem crossfireLinkTreeItem, DocumentContainerIdentity id)
        {
            CrossfireLinkTreeItem = crossfireLinkTreeItem ?? throw new ArgumentNullException(paramName: nameof(crossfireLinkTreeItem));
            Id = id ?? throw new ArgumentNullException(paramName: nameof(id));
        }
        public CrossfireLinkTreeItem CrossfireLinkTreeItem { get; }
        public DocumentContainerIdentity Id { get; }
    }
}
