/*
 * Holds one cached cell value with its row and column; results sort by row and then by column, and
 * two results are equal only when the value also matches.
 */
using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// A cached result value of one cell. Results sort by row, then by column, so that a sheet's
    /// results can be searched by position.
    /// </summary>
    [Serializable]
    public class CellResult : IComparable<CellResult>, ICloneable
    {
        public CellResult()
        {
        }

        public CellResult(int columnId, int rowId, double value)
        {
            this.ColumnId = columnId;
            this.RowId = rowId;
            this.Value = value;
        }

        public int ColumnId { get; set; }

        public int RowId { get; set; }

        public double Value { get; set; }

        public int CompareTo(CellResult other)
        {
            if (other == null)
            {
                // A null result sorts first, so any result compares greater than null.
                return 1;
            }

            // For example, row 2 column 9 sorts before row 3 column 1, since columns decide only
            // within the same row.
            int result = this.RowId.CompareTo(other.RowId);
            return result != 0 ? result : this.ColumnId.CompareTo(other.ColumnId);
        }

        public object Clone()
        {
            // Every property is a value type, so the copy shares nothing with the original.
            return this.MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            CellResult other = obj as CellResult;
            // double.Equals counts two NaN values as equal, which == would not.
            return other != null && other.RowId == this.RowId && other.ColumnId == this.ColumnId && other.Value.Equals(this.Value);
        }

        public override int GetHashCode()
        {
            // The hash leaves out Value, so results that Equals calls equal always share a hash.
            return (this.RowId * 397) ^ this.ColumnId;
        }
    }
}
