using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
  #region FolioResult
  /// <summary>
  /// A Folio Result.
  /// </summary>
  public class FolioResult : ICloneable
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FolioResult"/> class.
    /// </summary>
    public FolioResult()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FolioResult"/> class.
    /// </summary>
    /// <param name="copy">The FolioResult to copy.</param>
    public FolioResult(FolioResult copy)
    {
      // Each SheetResults entry is cloned, so the copy and the source can be edited independently.
      SheetResultsList = Utilities.CloneArrayList(copy.SheetResultsList);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Deletes result specified within the SheetResultsList.
    /// </summary>
    /// <param name="sheetKey">Sheet Key to Find</param>
    /// <param name="row">Row Results</param>
    /// <param name="col">Column Results</param>
    public void DeleteResultSet(Guid sheetKey, int row, int col)
    {
      // Does nothing when the sheet is unknown or has no cached cells.
      if (TryGetSheetResults(sheetKey, out var results))
      {
        if (results.Results != null && results.Results.Length > 0)
        {
          results.DeleteResultSet(row, col);
        }
      }
    }

    /// <summary>
    /// Adds result specified to SheetResultsList.
    /// </summary>
    /// <param name="sheetKey">Sheet Key to Find</param>
    /// <param name="resultList">Row, Col, Value Results</param>
    public void AddResultSet(Guid sheetKey, CellResult[] resultList)
    {
      var key = new SheetResults();
      key.SheetKey = sheetKey;
      // SheetResultsList must stay sorted by SheetKey for this binary search to be valid. New
      // sheets are inserted at ~index to keep that order.
      int index = this.SheetResultsList.BinarySearch(key);

      SheetResults sheetResult;
      if (index < 0)
      {
        sheetResult = new SheetResults();
        sheetResult.SheetKey = sheetKey;
        this.SheetResultsList.Insert(~index, sheetResult);
      }
      else
      {
        sheetResult = this.SheetResultsList[index] as SheetResults;
      }

      if (sheetResult.Results != null && sheetResult.Results.Length > 0)
      {
        // Cells are merged by CellResult ordering. A cell that compares equal to an existing one
        // replaces it, and any other cell is inserted at its sorted position. The existing array
        // must already be sorted.
        List<CellResult> list = new List<CellResult>(sheetResult.Results);

        foreach (var cell in resultList)
        {
          index = list.BinarySearch(cell);

          if (index >= 0)
          {
            list[index] = cell;
          }
          else
          {
            list.Insert(~index, cell);
          }
        }

        sheetResult.Results = list.ToArray();
      }
      else
      {
        // An empty sheet takes the incoming array unchanged, without sorting it or checking for
        // duplicates. Later binary searches depend on the caller passing cells in sorted order.
        sheetResult.Results = resultList;
      }
    }
    #endregion

    #region Private Methods

    private bool TryGetSheetResults(Guid sheetKey, out SheetResults results)
    {
      results = null;

      var key = new SheetResults();
      key.SheetKey = sheetKey;
      int index = this.SheetResultsList.BinarySearch(key);

      if (index >= 0)
      {
        results = this.SheetResultsList[index] as SheetResults;
      }

      return results != null;
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Evaluates equality against another object.
    /// </summary>
    /// <param name="obj">The other object.</param>
    /// <returns>true if the objects are deemed equal; else false.</returns>
    public override bool Equals(object obj)
    {
      FolioResult other = obj as FolioResult;

      if (other == null)
        return false;

      if (!Utilities.CheckEquals(SheetResultsList, other.SheetResultsList))
        return false;

      return true;
    }

    /// <summary>
    /// Get a hash code representing the value of the object.
    /// </summary>
    /// <returns>The hash code for the object.</returns>
    public override int GetHashCode()
    {
      // ReSharper disable once BaseObjectGetHashCodeCallInGetHashCode
      return base.GetHashCode();
    }
    #endregion

    #region ICloneable Members

    /// <summary>
    /// Create a copy of the object
    /// </summary>
    /// <returns>A clone of the object.</returns>
    public object Clone()
    {
      return new FolioResult(this);
    }

    #endregion

    #region Properties
    /// <summary>
    /// Untyped list. XmlArrayItem lets XmlSerializer read each element back as a SheetResults.
    /// </summary>
    [XmlArrayItem(typeof(SheetResults))]
    public ArrayList SheetResultsList { get; set; } = new ArrayList();
    #endregion

  }
  #endregion
}
