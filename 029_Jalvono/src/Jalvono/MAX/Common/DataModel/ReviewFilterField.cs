/*
 * Lists the fields a review filter can test, each with an explicit number, a display Description
 * and a ReviewItemType attribute. The attribute names which review items the field applies to
 * (Tagging, Comment or Both) and the kind of value it holds. Some fields also pass a third boolean
 * argument and others leave it out. Code that looks up a field by its display text must use the
 * Description, which often differs from the member name.
 */
using System.ComponentModel;

using Jalvono.MAX.Common.DataModel.Attributes;

namespace Jalvono.MAX.Common.DataModel {
    public enum ReviewFilterField {
        /// <summary>
        /// Empty is the only member with a blank description and no data type in its attribute. Its
        /// value is 0, the default for the enum.
        /// </summary>
        [Description( "" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging )]
        Empty = 0,

        /// <summary>
        /// Approved is a Tagging field compared as a Bool.
        /// </summary>
        [Description( "Approved" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Bool, false )]
        Approved = 1,

        [Description( "Balance Type" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, false )]
        BalanceType = 2,

        [Description( "Comment Source" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Fixed, false )]
        CommentSource = 3,

        /// <summary>
        /// Shown as "Dimension/Member". It is a String field and passes no third argument.
        /// </summary>
        [Description( "Dimension/Member" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String )]
        Dimension = 4,

        [Description( "Element Attribute" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed )]
        ElementAttribute = 5,

        /// <summary>
        /// ElementId is the only member whose third attribute argument is true.
        /// </summary>
        [Description( "Element ID" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String, true )]
        ElementId = 6,

        [Description( "Label" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String, false )]
        Label = 7,

        [Description( "Standard Label" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String, false )]
        StandardLabel = 8,

        [Description( "Period Type" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed )]
        PeriodType = 9,

        /// <summary>
        /// The member is named LabelRole but displays as "Preferred Label Role".
        /// </summary>
        [Description( "Preferred Label Role" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String, false )]
        LabelRole = 10,

        [Description( "Reverse Sign" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Bool, false )]
        ReverseSign = 11,

        /// <summary>
        /// Reviewed is a Comment field with a Bool value, unlike Approved, which is a Tagging
        /// field.
        /// </summary>
        [Description( "Reviewed" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Bool, false )]
        Reviewed = 12,

        /// <summary>
        /// Named CommentRound but displayed as "Round". It is a Comment field with a Numeric value.
        /// </summary>
        [Description( "Round" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Numeric, false )]
        CommentRound = 13,

        [Description( "Comment Type" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Fixed, false )]
        CommentType = 14,

        /// <summary>
        /// Named Author but displayed as "User", so searches by display text must use "User".
        /// </summary>
        [Description( "User" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.String, false )]
        Author = 15,

        /// <summary>
        /// Worksheet and Section are the only members marked Both, so they apply to tagging and
        /// comment items alike.
        /// </summary>
        [Description( "Worksheet" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Both, ReviewItemTypeAttribute.DataType.String )]
        Worksheet = 16,

        /// <summary>
        /// Section is the only field that uses the Section data type.
        /// </summary>
        [Description( "Section" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Both, ReviewItemTypeAttribute.DataType.Section )]
        Section = 17,

        [Description( "Data Type (Item Type)" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed )]
        DataType = 18,

        [Description( "Unit Type" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed )]
        UnitType = 19,

        [Description( "Precision" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed )]
        Precision = 20,

        [Description( "Scale" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed )]
        Scale = 21,

        [Description( "Calendar" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, false )]
        Calendar = 22,

        [Description( "Instance Document Balance Type" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed )]
        InstanceDocumentBalanceType = 23,

        /// <summary>
        /// InstanceDocumentValue is the only Tagging field with a Numeric value; CommentRound is
        /// the other Numeric field.
        /// </summary>
        [Description( "Instance Document Value (Numeric)" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Numeric )]
        InstanceDocumentValue = 24,

        [Description( "Is Text Block" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Bool, false )]
        IsTextBlock = 25,

        [Description( "Report Name" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String, false )]
        ReportName = 26,

        /// <summary>
        /// The two comment date fields are the only ones with the Date data type. They share a
        /// prefix and differ in After or Before.
        /// </summary>
        [Description( "Comment Date After" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Date, false )]
        CommentDateAfter = 27,

        [Description( "Comment Date Before" )]
        [ReviewItemType( ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Date, false )]
        CommentDateBefore = 28,
    }
}
