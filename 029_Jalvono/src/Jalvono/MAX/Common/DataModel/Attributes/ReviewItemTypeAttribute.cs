using System;

namespace Jalvono.MAX.Common.DataModel.Attributes
{
    /// <summary>
    /// Tells which review items (tagging, comment or both) a review filter field applies to, the
    /// kind of value it compares and whether that value is matched exactly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ReviewItemTypeAttribute : Attribute
    {
        public enum ReviewItem
        {
            Tagging,
            Comment,
            Both
        }

        public enum DataType
        {
            String,
            Bool,
            Fixed,
            Numeric,
            Date,
            Section
        }

        public ReviewItemTypeAttribute(ReviewItem reviewItem)
            : this(reviewItem, DataType.String)
        {
        }

        public ReviewItemTypeAttribute(ReviewItem reviewItem, DataType dataType)
            : this(reviewItem, dataType, true)
        {
        }

        public ReviewItemTypeAttribute(ReviewItem reviewItem, DataType dataType, bool isExactMatch)
        {
            this.ReviewItemField = reviewItem;
            this.ReviewDataType = dataType;
            this.IsExactMatch = isExactMatch;
        }

        public ReviewItem ReviewItemField { get; }

        public DataType ReviewDataType { get; }

        public bool IsExactMatch { get; }
    }
}
