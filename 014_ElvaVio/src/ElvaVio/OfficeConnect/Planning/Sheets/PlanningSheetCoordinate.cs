/*
 * Identifies a sheet cell by a row id string and a ColumnId, with value equality so coordinates
 * can serve as dictionary keys or set members.
 */
using System;
using System.Diagnostics;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
  [DebuggerDisplay("[{ColumnId.Value},{RowId}]")]
  public class PlanningSheetCoordinate : IEquatable<PlanningSheetCoordinate>
  {
    /// <summary>
    /// RowId is settable, unlike ColumnId, and feeds the hash code, so it should not change while
    /// the instance sits in a hash-based collection.
    /// </summary>
    public string RowId { get; set; }
    public ColumnId ColumnId { get; }

    public PlanningSheetCoordinate(string rowId, ColumnId columnId)
    {
      if (string.IsNullOrEmpty(rowId))
      {
        throw new ArgumentException("Value can't be null or empty", nameof(rowId));
      }
      
      if (columnId == null)
      {
        throw new ArgumentNullException(nameof(columnId));
      }

      this.RowId = rowId;
      this.ColumnId = columnId;
    }

    public override int GetHashCode()
    {
      return GeneralUtility.CombineHashCodes(RowId, ColumnId);
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as PlanningSheetCoordinate);
    }

    public bool Equals(PlanningSheetCoordinate other)
    {
      if (other == null)
      {
        return false;
      }

      // == is not overloaded here, so this is a reference check that short-cuts comparing an
      // instance with itself.
      if (this == other)
      {
        return true;
      }

      // string.Equals is ordinal and case-sensitive, so row ids "a1" and "A1" are different
      // coordinates.
      return this.ColumnId.Equals(other.ColumnId) && this.RowId.Equals(other.RowId);
    }
  }
}
