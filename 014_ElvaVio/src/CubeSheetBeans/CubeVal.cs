/*
 * Represents one member of a dimension, identified by i with fields n and a. The string a is split
 * on commas into positional attributes, and the flag methods read fixed positions from that array.
 * The parent, firstChild and nextSibling links and the dimension are wired by the model's tree
 * builder after construction. Several methods also branch on whether the owning dimension is the
 * level, account or time dimension.
 */
namespace CubeSheetBeans
{
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    public class CubeVal
    {
        public readonly string i;
        public readonly string n;
        public readonly string a;

        /// <summary>
        /// Positional values split from a; null when a is null, in which case most accessors fall
        /// back to defaults.
        /// </summary>
        private string[] attributes;

        /// <summary>
        /// Set by the constructor and set again by addFirstChild.
        /// </summary>
        private CubeVal parent;

        private CubeVal firstChild;

        private CubeVal nextSibling;

        private CubeDim dimension;

        /// <summary>
        /// True only for a value built with no parent and a blank a, which is how the factory makes
        /// each dimension's root.
        /// </summary>
        public readonly bool isTopSentinelValue;

        public CubeVal Parent
        {
            get
            {
                return parent;
            }
        }

        public CubeVal FirstChild
        {
            get
            {
                return firstChild;
            }
        }

        public CubeVal NextSibling
        {
            get
            {
                return nextSibling;
            }
        }

        public CubeDim Dimension
        {
            get
            {
                return dimension;
            }
        }

        public bool Attribute
        {
            get
            {
                // Needs setDim to have been called first, since dimension starts out null.
                return dimension.attribute;
            }
        }

        public CubeVal(string i, string n, string a, CubeVal parent)
        {
            this.parent = parent;
            this.i = i;
            this.n = n;
            this.a = a;
            // For example an a of "7,0,1,0,2" gives five entries; a null a leaves attributes null.
            attributes = a?.Split(new char[] { ',' });
            isTopSentinelValue = (parent == null && string.IsNullOrWhiteSpace(a));
        }


        /// <summary>
        /// Compares n, i, a and the dimension by reference, so same-id values in different
        /// dimensions are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            CubeVal cv = obj as CubeVal;
            bool isEqual = cv != null;
            if (isEqual)
            {
                isEqual = cv.n.Equals(n) && cv.i.Equals(i) && cv.a.Equals(a)
                    && cv.dimension == dimension;
            }
            return isEqual;
        }

        // Hashes the readonly fields that Equals compares, so equal values hash alike.
        public override int GetHashCode() { return unchecked(((n?.GetHashCode() ?? 0) * 31 + (i?.GetHashCode() ?? 0)) * 31 + (a?.GetHashCode() ?? 0)); }

        /// <summary>
        /// Replaces any earlier first child and points the child back at this value.
        /// </summary>
        public void addFirstChild(CubeVal child)
        {
            if (child == null) { throw new ArgumentNullException(nameof(child)); }

            firstChild = child;
            child.parent = this;
        }

        /// <summary>
        /// Leaves next.parent as set by its constructor.
        /// </summary>
        public void addNextSibling(CubeVal next)
        {
            this.nextSibling = next;
        }

        public void setDim(CubeDim dim)
        {
            this.dimension = dim;
        }

        /// <summary>
        /// Only the level dimension's phantom values count.
        /// </summary>
        public bool isOnlyLevel()
        {
            return isPhantom() && dimension.IsLevel;
        }

        /// <summary>
        /// Uses attributes[0], or "0" when attributes is null; when attributes exist but position 0
        /// is "0", it strips ASCII letters from i instead, so an i of "T12" gives "12".
        /// </summary>
        public string idAsIntStr()
        {
            string id = string.Empty;
            id = attributes == null ? "0" : attributes[0];

            if ("0".Equals(id, StringComparison.CurrentCulture) && attributes != null)
            {
                Regex rgx = new Regex("[A-Za-z]*");
                id = rgx.Replace(i, "");
            }
            return id;
        }

        /*
         * CV is stored in XML as an integer.
         * @return the int id
         */
        public int idAsInt()
        {
            // Throws FormatException when the resulting string is not a whole number, for example
            // when i still contains digits mixed with other symbols.
            return Int32.Parse(idAsIntStr(), CultureInfo.CurrentCulture);
        }

        public bool isRollup()
        {
            // Requires at least two attributes with a parsable count at position 1, since the
            // index is read directly.
            return attributes != null
                && Int32.Parse(attributes[1], CultureInfo.CurrentCulture) > 0;
        }

        public bool isPhantom()
        {
            // Position 2; a missing or non-numeric entry counts as false.
            return checkAttributeIsTrue(2);
        }

        public bool notLocked()
        {
            // Reads position 3 directly, so a shorter attribute list throws.
            return attributes != null && attributes[3].Equals("0", StringComparison.CurrentCulture);
        }


        public DisplayAsType DisplayAsType
        {
            get
            {
                DisplayAsType displayAs;
                // Null attributes display as Numeric; a value outside 0–3 gives Invalid.
                string attrVal = attributes == null ? "0" : attributes[4];

                switch (attrVal)
                {
                    case "0":
                        displayAs = DisplayAsType.Numeric;
                        break;
                    case "1":
                        displayAs = DisplayAsType.Currency;
                        break;
                    case "2":
                        displayAs = DisplayAsType.Percentage;
                        break;
                    case "3":
                        displayAs = DisplayAsType.UseAccount;
                        break;
                    default:
                        displayAs = DisplayAsType.Invalid;
                        break;
                }

                return displayAs;
            }
        }

        public bool isCummulativeAccount()
        {
            // Position 6, and only in the account dimension; isAssumptionAccount uses position 11
            // the same way.
            return dimension.IsAccount && checkAttributeIsTrue(6);
        }

        public bool isAssumptionAccount()
        {
            return dimension.IsAccount && checkAttributeIsTrue(11);
        }

        public bool isRootId()
        {
            // Position 5, and only in the level dimension.
            return dimension.IsLevel && checkAttributeIsTrue(5);
        }

        /// <summary>
        /// Returns the Id to be used in the add member commands of the plan explorer panel.
        /// </summary>
        public string idForExporer()
        {
            string id = string.Empty;
            // For example a non-special rollup value with attributes "0,3" returns i; so does any
            // value whose position 0 is "0".
            id = attributes == null ? "0" : attributes[0];

            // Explorer needs position as Id
            if (isRollup() && !dimension.IsTime && !dimension.IsAccount && !dimension.IsLevel)
            {
                id = i;
            }
            else if ("0".Equals(id, StringComparison.CurrentCulture))
            {
                id = i;
            }

            return id;
        }

        private bool checkAttributeIsTrue(int index)
        {
            int value;
            // Out-of-range indexes and non-numeric entries return false, and only the exact value
            // 1 counts as true.
            return attributes != null
                && index < attributes.Length
                && int.TryParse(attributes[index], out value) && value == 1;
        }
    }
}
