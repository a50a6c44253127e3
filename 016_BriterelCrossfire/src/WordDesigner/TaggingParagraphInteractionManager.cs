using Jalvono.MAX.Client.DocumentInterface.Data;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Common.DataModel;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Applies links to tagged paragraphs through the Word controls interaction manager.
    /// </summary>
    public class TaggingParagraphInteractionManager : ITaggingParagraphManager
    {
        /// <summary>
        /// Manages the Word controled parts of the Interaction Manager.
        /// </summary>
        private readonly IWordControlsInteractionManager wordInteractionControls = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:TaggingParagraphInteractionManager" /> class.
        /// </summary>
        /// <param name="wordControls">The word controls.</param>
        public TaggingParagraphInteractionManager(IWordControlsInteractionManager wordControls)
        {
            wordInteractionControls = wordControls;
        }

        /// <summary>
        /// Called to signify a specific paragraph has been tagged
        /// </summary>
        /// <param name="paragraphItem">the Liquid Crossfire paragraph being acted upon</param>
        /// <param name="treeItem">the Liquid Crossfire control being acted upon</param>
        /// <param name="documentContainerId">The document container identity.</param>
        /// <returns>
        ///   <c>true</c> if the paragraph was tagged, <c>false</c> otherwise
        /// </returns>
        public bool ApplyParagraphLink(ParagraphNumberItemBase paragraphItem, CrossfireLinkTreeItem treeItem, DocumentContainerIdentity documentContainerId)
        {
            // A null paragraph item is not an error; the method simply reports that nothing was
            // tagged.
            bool paragraphTagged = false;
            if (paragraphItem != null)
            {
                //Select the item, to ensure that the update will take hold.
                paragraphItem.SelectValue();

                //Apply the link and reset value if applied successfully.
                if (wordInteractionControls.ApplyCrossfireLinkToSelectedRange(documentContainerId, treeItem, CrossfireLinkingDragDropPath.Ctrl_Alt, true))
                {
                    paragraphItem.ResetValue();
                    paragraphTagged = true;
                }
            }
            return paragraphTagged;
        }
    }
}
