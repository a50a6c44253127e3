/*
 * Wraps a non-empty string column identifier so it can be compared by exact ordinal text, used as
 * a hash key and read as an integer column number. The constructor rejects null or empty input,
 * and equality, both operators and the hash code all depend on Value alone.
 */
using Newtonsoft.Json;
using System;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public class ColumnId : IEquatable<ColumnId>
    {
        public string Value { get; set; }

        /// <summary>
        /// Excluded from JSON so only Value is serialized; the number is recomputed from Value on
        /// every read, with -1 passed to the parser as its default.
        /// </summary>
        [JsonIgnore]
        public int Number
        {
            get
            {
                // strip off type designator if present, e.g. "c" for "cv_c3"
                string idWithoutPrefix = Utilities.RemoveIdPrefixes(Value);
                return ParsingHelper.Parse<int>(idWithoutPrefix, -1);
            }
        }

        public ColumnId(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("Value can't be null or empty.", "value");
            }
            Value = value;
        }

        public bool Equals(ColumnId other)
        {
            return other != null && string.Equals(Value, other.Value, StringComparison.Ordinal);
        }

        public static bool operator ==(ColumnId left, ColumnId right)
        {
            // Casting to object keeps these null and identity checks from calling this operator
            // again recursively.
            if ((object)left == null && (object)right == null || (object)left == (object)right)
            {
                return true;
            }
            if ((object)left != null)
            {
                return left.Equals(right);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same string that Equals compares, so equal ids hash alike; Value has a
            // public setter, and changing it while the id is a dictionary key changes its hash.
            return Value.GetHashCode();
        }

        public static bool operator !=(ColumnId left, ColumnId right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            ColumnId other = obj as ColumnId;
            // The as cast yields null for objects of other types too, so they are unequal as well.
            if (other == null)
            {
                return false;
            }
            return Equals(other);
        }
    }
}
