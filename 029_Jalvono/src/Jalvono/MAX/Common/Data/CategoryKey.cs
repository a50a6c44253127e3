/*
 * Wraps a 16-bit category id as a value key. Ordering, hashing and equality all go by that id
 * alone. ToXml and FromXml carry the id as a CategoryID child inside a CategoryKey element.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Key of a data category: the category id.
    /// </summary>
    [Serializable]
    public struct CategoryKey : IComparable<CategoryKey>
    {
        private const string XmlElementName = "CategoryKey";
        private const string CategoryIdElementName = "CategoryID";

        public CategoryKey(ushort categoryId)
        {
            this.CategoryId = categoryId;
        }

        public ushort CategoryId { get; }

        /// <summary>
        /// Gets an object that represents the Empty key.
        /// </summary>
        public static readonly CategoryKey Empty = new CategoryKey(0);

        /// <summary>
        /// Orders by the numeric id, so key 3 sorts before key 12 even though their text would sort
        /// the other way.
        /// </summary>
        public int CompareTo(CategoryKey other)
        {
            return this.CategoryId.CompareTo(other.CategoryId);
        }

        /// <summary>
        /// Gives the id as invariant decimal text, so 42 becomes "42" whatever the current culture
        /// is.
        /// </summary>
        public string ToHashCodeString()
        {
            return XmlConvert.ToString(this.CategoryId);
        }

        public override int GetHashCode()
        {
            return this.CategoryId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type is never equal. A default CategoryKey equals
            // Empty because both hold id 0.
            return obj is CategoryKey && ((CategoryKey)obj).CategoryId == this.CategoryId;
        }

        public static CategoryKey FromXml(XContainer element)
        {
            if (element == null) { throw new ArgumentNullException(nameof(element)); }

            // Reads the id from the CategoryID child, the same element name that ToXml nests under
            // CategoryKey.
            return new CategoryKey(element.GetElementValue<ushort>(CategoryIdElementName));
        }

        public XElement ToXml()
        {
            return new XElement(XmlElementName, new XElement(CategoryIdElementName, XmlConvert.ToString(this.CategoryId)));
        }
    }
}
