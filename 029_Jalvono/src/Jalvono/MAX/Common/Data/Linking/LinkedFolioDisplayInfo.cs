namespace Jalvono.MAX.Common.Data.Linking
{
    using System;

    /// <summary>
    /// This is a class that contains folio display information.  This is 
    /// used for the grid link display and the display of links within the addin.
    /// </summary>
    public class LinkedFolioDisplayInfo
    {
        /// <summary>
        /// Gets or sets the block id.
        /// </summary>
        /// <value>The block id.</value>
        public Guid BlockId { get; set; }

        /// <summary>
        /// Gets or sets the link folio id.
        /// </summary>
        /// <value>The link folio id.</value>
        public Guid LinkFolioId { get; set; }

        /// <summary>
        /// Gets or sets the source id.
        /// </summary>
        /// <value>The source id.</value>
        public Guid SourceId { get; set; }

        /// <summary>
        /// Gets or sets the object relative location.
        /// </summary>
        /// <value>The object relative location.</value>
        public string ObjectRelativeLocation { get; set; }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>The name of the object.</value>
        public string ObjectName { get; set; }

        /// <summary>
        /// Gets or sets the name of my range.
        /// </summary>
        /// <value>My name of the range.</value>
        public string MyRangeName { get; set; }

        /// <summary>
        /// Gets or sets the name of my section.
        /// </summary>
        /// <value>My name of the section.</value>
        public string MySectionName { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the formatting option.
        /// </summary>
        /// <value>The formatting option.</value>
        public string FormattingOption { get; set; }

        /// <summary>
        /// Gets or sets the date last updated.
        /// </summary>
        /// <value>The date last updated.</value>
        public DateTime DateLastUpdated { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }
    }
}
