/*
 * Represents one filter condition over a field chosen from an enum: the field, its comparison
 * operator, a value as text, a group id and how it joins other conditions. Both constructors check
 * at run time that TEnum is an enum, since the class declares no enum constraint.
 * GetReviewItemAttribute reads by reflection the metadata attached to the chosen enum member.
 * Clone produces a separate instance holding the same five values.
 */
using System;
using System.Reflection;
using Jalvono.MAX.Common.DataModel.Attributes;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Common.DataModel
{
    [Serializable]
    public class FilterParameter<TEnum> : ICloneable
    {
        #region FIELDS
        /// <summary>
        /// Cached once per closed generic type and reused by every attribute lookup.
        /// </summary>
        private static readonly Type _reviewItemFieldType = typeof (ReviewItemTypeAttribute);

        #endregion FIELDS END

        #region PROPERTIES
        public TEnum FieldName { get; set; }
        public string FieldValue { get; set; }
        public Guid GroupId { get; set; }
        public FilterOperatorType Operator { get; set; }
        public ConditionalOperatorType ConditionalOperator { get; set; }
        #endregion PROPERTIES END



        /// <summary>
        /// Clone uses this constructor, so cloning runs the enum check again.
        /// </summary>
        public FilterParameter()
        {
            if (!typeof (TEnum).IsEnum)
            {
                throw new NotSupportedException(
                    "The Generic Class FilterParameter<TEnum> requires that TEnum is an Enum type");
            }
        }

        public FilterParameter(Guid groupId, ConditionalOperatorType conditionalOperator,
                               TEnum fieldName, FilterOperatorType operatorType, String value)
        {

            if (!typeof (TEnum).IsEnum)
            {
                throw new NotSupportedException(
                    "The Generic Class FilterParameter<TEnum> requires that TEnum is an Enum type");
            }


            GroupId = groupId;
            ConditionalOperator = conditionalOperator;
            FieldName = fieldName;
            Operator = operatorType;
            FieldValue = value;
        }

        public ReviewItemTypeAttribute GetReviewItemAttribute()
        {
            ReviewItemTypeAttribute reviewItemTypeAttribute = null;
            // FieldName must be a single defined member: ToString then gives its declared name,
            // and GetField finds the enum's static field with that name. The method returns null
            // when that member carries no ReviewItemTypeAttribute.
            FieldInfo fi = FieldName.GetType().GetField(FieldName.ToString());
            reviewItemTypeAttribute =
                Attribute.GetCustomAttribute(fi, _reviewItemFieldType) as ReviewItemTypeAttribute;
            return reviewItemTypeAttribute;
        }


        #region ICloneable Members

        public object Clone()
        {
            // Copies every property value into a fresh instance, so changing the clone's values
            // does not change this one.
            FilterParameter<TEnum> clone = new FilterParameter<TEnum>();
            clone.ConditionalOperator = this.ConditionalOperator;
            clone.FieldName = this.FieldName;
            clone.FieldValue = this.FieldValue;
            clone.GroupId = this.GroupId;
            clone.Operator = this.Operator;
            
            return clone;
        }

        #endregion ICloneable Members


    }


}
