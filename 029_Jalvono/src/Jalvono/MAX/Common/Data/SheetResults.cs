/*
 * Holds the cell results of one sheet, keyed by a Guid, and removes a single cell, a whole row or
 * a whole column from them. Instances are ordered by SheetKey alone, which FolioResult relies on
 * for binary search in its sorted list. Every deletion replaces Results with a new array rather
 * than editing it in place.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
  public class SheetResults : IComparable, ICloneable
  {
    #region Properties

    public Guid SheetKey
    {
      get { return sheetKey; }
      set { sheetKey = value; }
    }

    public CellResult[] Results { get; set; }

    #endregion

    /// <summary>
    /// Each new instance starts with a random key; a search probe must set SheetKey before
    /// comparing.
    /// </summary>
    protected Guid sheetKey = Guid.NewGuid();

    #region Constructors

    public SheetResults()
    {
    }

    public SheetResults(SheetResults copy)
    {
      this.sheetKey = copy.sheetKey;
      Results = Utilities.CloneArray(copy.Results, typeof(CellResult)) as CellResult[];

    }

    #endregion

    #region Public Methods

    /// <summary>
    /// A col of 0 removes every cell in the row, and a row of 0 removes every cell in the column.
    /// For example, (3, 0) drops all cells with RowId 3, and (0, 0) takes the row branch with row
    /// 0. When both are nonzero, only the one matching cell is removed.
    /// </summary>
    public void DeleteResultSet(int row, int col)
    {
      if (col == 0)
      {
        DeleteRowResultSet(row);
        return;
      }
      else if (row == 0)
      {
        DeleteColResultSet(col);
        return;
      }

      List<CellResult> list = new List<CellResult>(Results);
      // The binary search assumes Results is sorted by CellResult's ordering. When no match is
      // found, Results is left unchanged.
      int index = list.BinarySearch(new CellResult(col, row, 0));

      if (index >= 0)
      {
        list.RemoveAt(index);
        Results = list.ToArray();
      }
    }
    #endregion

    #region Private Methods

    private void DeleteRowResultSet(int row)
    {
      List<CellResult> list = new List<CellResult>(Results.Length);
      for (int i = 0; i < Results.Length; i++)
      {
        if (Results[i].RowId != row)
        {
          list.Add(Results[i]);
        }
      }

      Results = list.ToArray();
    }

    private void DeleteColResultSet(int col)
    {
      List<CellResult> list = new List<CellResult>(Results.Length);
      for (int i = 0; i < Results.Length; i++)
      {
        if (Results[i].ColumnId != col)
        {
          list.Add(Results[i]);
        }
      }

      Results = list.ToArray();
    }

    #endregion

    #region Overrides

    public override bool Equals(object obj)
    {
      SheetResults other = obj as SheetResults;

      if (other == null)
        return false;

      if (!sheetKey.Equals(other.sheetKey))
        return false;

      if (!Utilities.CheckEquals(Results, other.Results))
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      // ReSharper disable once BaseObjectGetHashCodeCallInGetHashCode
      return base.GetHashCode();
    }

    #endregion

    #region IComparable Members

    public int CompareTo(object obj)
    {
      SheetResults other = obj as SheetResults;

      // Compares keys only, so two instances with the same SheetKey but different Results sort as
      // equal.
      return sheetKey.CompareTo(other.sheetKey);
    }

    #endregion

    #region ICloneable Members

    public object Clone()
    {
      return new SheetResults(this);
    }

    #endregion


  }
}
