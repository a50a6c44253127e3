using System;
using Jalvono.MAX.Common.Data.Security;
using System.ComponentModel;

namespace Jalvono.MAX.Common.DataModel
{
    public enum RegionType
    {
        /// <summary>
        /// Values 1 and 2 match ExcelSelectionTypes Cell and Row.
        /// </summary>
        None = 0,       // These are the same as the ExcelSelectionTypes (bit flags).
        Range = 1,
        Noteblock = 2,
    }

    // The value is saved in the server database.
    // DO NOT CHANGE THE VALUE since it is used in the server database.
    // Excel referenced.
    public enum ExplorerType
    {
        /// <summary>
        /// Every member has an explicit value, so new members must use numbers after 14.
        /// </summary>
        NotSet = 0,
        Worksheet = 1,
        Abstract = 2,
        Element = 3,
        ElementDimension = 4,
        Extended = 5,
        Flowthrough = 6,
        DimensionMember = 7,
        DimensionAxis = 8,
        Comment = 9,
        Noteblock = 10,
        Region = 11,
        ElementDimensionBranch = 12,
        CommentBranch = 13,
        NoteBlockBranch = 14
    }

    // DON'T MODIFY, ONLY ADD!! The value is saved in the server database.
    // Create a task in Mercury to replace the server call before this file is modified and submitted.
    // Excel referenced.
    public enum ActivityState
    {
        /// <summary>
        /// The stored numbers are fixed: Unavailable (6) blocks editing in ContentSection, and
        /// Executing (3) together with a lock blocks activity.
        /// </summary>
        None = 0,
        Close = 1,
        Cancel = 2,
        Executing = 3,
        Fail = 4,
        ReadOnly = 5,
        Unavailable = 6,
    }

    // DON'T MODIFY, ONLY ADD!! The value is saved in the server database.
    // Excel referenced.
    public enum OperationType
    {
        /// <summary>
        /// The Description attributes give display text. New members must continue after 17.
        /// </summary>
        [Description("None")]
        None = 0,
        [Description("Add Comment")]
        AddComment = 1,
        [Description("Approve Comment")]
        ApproveComment = 2,
        [Description("Delete Comment")]
        DeleteComment = 3,
        [Description("Edit Comment")]
        EditComment = 4,
        [Description("Add Content")]
        AddContent = 5,
        [Description("Approve Content")]
        ApproveContent = 6,
        [Description("Delete Content")]
        DeleteContent = 7,
        [Description("Edit Content")]
        EditContent = 8,
        [Description("Add Tag")]
        AddTag = 9,
        [Description("Approve Tag")]
        ApproveTag = 10,
        [Description("Delete Tag")]
        DeleteTag = 11,
        [Description("Edit Tag")]
        EditTag = 12,
        [Description("Acquire Lock")]
        AcquireLock = 13,
        [Description("Release Lock")]
        ReleaseLock = 14,
        [Description("Update Status")]
        UpdateStatus = 15,
        [Description("Item Created")]
        ItemCreated = 16,
        [Description("Item Removed")]
        ItemRemoved = 17
    }

    // Progression status values.
    // DON'T MODIFY, ONLY ADD!! The value is saved in the server database.
    // Create a task in Mercury to replace the server call before this file is modified and submitted.
    // Excel referenced.
    public enum ProgressionStatus
    {
        /// <summary>
        /// Values 2 to 4 are no longer used but keep their numbers so that stored data still
        /// resolves. New members must start at 8.
        /// </summary>
        [Description("None")]
        None = 0,
        [Description("Complete")]
        Complete = 1,
        [Description("Content Complete")]
        ContentComplete = 2,        // Obsolted since content tag.
        [Description("Content In Progress")]
        ContentInProgress = 3,      // Obsoleted since content tag.
        [Description("Content Pending")]
        ContentPending = 4,         // Obsoleted since content tag.
        [Description("XBRL Complete")]
        XBRLComplete = 5,           // Used by content tag.
        [Description("XBRL In Progress")]
        XBRLInProgress = 6,         // Used by content tag.
        [Description("XBRL Pending")]
        XBRLPending = 7,            // Used by content tag.
    }

    /// <summary>
    /// Identifies things like: is the tagging at the paragraph level or the Table level, or Both
    /// is the source EXCEL or WORD?
    /// </summary>
    /// <remarks>
    /// 1. Depending on the drag-N-drop origin the right y position must be specified.
    /// 2. If the origin of the drag is a Table, the value must be resolved to a specific Cell
    ///     the source of the data will be relative to the selected table.
    /// 3. If table tagging does not exist, there must be a way to indicate that there is no valid target.
    /// </remarks>
    public enum CrossfireLinkingDragDropPath
    {
        TaggingParagraph,    // Drag and drop to <see Noteblock>, instead of cell.
        TaggingTable,        // Normal case, drag and drop to cell, supporting cell level linking.
        None,
        Ctrl_Alt,
    }

    /// <summary>
    /// How did we get here?  Like, what was the path taken to get to this point
    /// </summary>
    public enum CrossfireLinkingPath
    {
        RightMouseClick,
        Menu
    }

    /// <summary>
    /// Indicates where the crossfire link should appear in the Crossfire Link
    /// manger by default, which page: Destination paragraph/link destinations,
    /// Source paragraph/link sources, or Source table/link sources.
    /// </summary>
    public enum CrossfireLinkingLocation
    {
        Table,
        Paragraph,
    }

    public enum CrossfireLinkingFormatting
    {
        /// <summary>
        /// This is a formatting for a crossfire Destination link, where there is no source link.
        /// </summary>
        Destination,
        /// <summary>
        /// This forms a crossfire source link, that may be part of a complete link or by it self forms the source part of a
        /// yet to be completed dynamic link, AKA one-way-binding or one-to-many.
        /// </summary>
        Source,
    }

    /// <summary>
    /// The different type of MetaData filter predefined in briterel client.
    /// </summary>
    public enum PredefinedFilterType
    {
        LinkedAll = 4,
        LinkedNarrative = 5,
        LinkedTable = 6,
    }
}
