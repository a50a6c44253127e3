using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Applies links to the values found in tagged paragraphs.
    /// </summary>
    public interface ITaggingParagraphManager
    {
        /// <summary>
        /// Called to signify a specific paragraph has been tagged
        /// </summary>
        /// <param name="paragraphItem">the Liquid Crossfire paragraph being acted upon</param>
        /// <param name="treeItem">the Liquid Crossfire control being acted upon</param>
        /// <param name="documentContainerId">The document container identity.</param>
        /// <returns>
        ///   <c>true</c> if the paragraph was tagged, <c>false</c> otherwise
        /// </returns>
        bool ApplyParagraphLink(ParagraphNumberItemBase paragraphItem, CrossfireLinkTreeItem treeItem, DocumentContainerIdentity documentContainerId);
    }
}
