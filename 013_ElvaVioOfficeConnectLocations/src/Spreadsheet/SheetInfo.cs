using System;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Names a worksheet by its reporting key, its index and its name. Two sheet infos are equal
    /// when their keys are equal; infos without a key are equal when their names are.
    /// </summary>
    public sealed class SheetInfo : IEquatable<SheetInfo>
    {
        public SheetInfo(Guid guid)
            : this(guid, 0, null)
        {
        }

        public SheetInfo(Guid guid, string name)
            : this(guid, 0, name)
        {
        }

        public SheetInfo(int index, string name)
            : this(Guid.Empty, index, name)
        {
        }

        public SheetInfo(Guid guid, int index, string name)
        {
            this.SheetKey = guid;
            this.SheetIndex = index;
            this.SheetName = name;
        }

        public Guid SheetKey { get; }

        public int SheetIndex { get; }

        public string SheetName { get; }

        /// <summary>
        /// True when the info names no sheet: it has neither a key nor a name.
        /// </summary>
        public bool IsEmpty => this.SheetKey == Guid.Empty && string.IsNullOrEmpty(this.SheetName);

        public bool Equals(SheetInfo other)
        {
            if (other is null)
            {
                return false;
            }

            return this.SheetKey == other.SheetKey
                && (this.SheetKey != Guid.Empty || string.Equals(this.SheetName, other.SheetName, StringComparison.Ordinal));
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SheetInfo);
        }

        public override int GetHashCode()
        {
            if (this.SheetKey != Guid.Empty || this.SheetName == null)
            {
                return this.SheetKey.GetHashCode();
            }

            return StringComparer.Ordinal.GetHashCode(this.SheetName);
        }

        public static bool operator ==(SheetInfo left, SheetInfo right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(SheetInfo left, SheetInfo right)
        {
            return !(left == right);
        }
    }
}
