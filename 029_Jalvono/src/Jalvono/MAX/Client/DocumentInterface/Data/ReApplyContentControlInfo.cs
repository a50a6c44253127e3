namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// A content control that the design template removed for the time of a design operation, to
    /// apply it again afterwards.
    /// </summary>
    public class ReApplyContentControlInfo
    {
        /// <summary>
        /// Gets or sets the id of the block whose content control was removed.
        /// </summary>
        public string BlockId { get; set; }

        /// <summary>
        /// Gets or sets the tag of the content control.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets the title of the content control.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the contents of the content control were locked.
        /// </summary>
        public bool LockContents { get; set; }

        /// <summary>
        /// Gets or sets the name of the bookmark that keeps the range of the content control.
        /// </summary>
        public string BookmarkName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the document was protected before the removal.
        /// </summary>
        public bool WasProtected { get; set; }
    }
}
