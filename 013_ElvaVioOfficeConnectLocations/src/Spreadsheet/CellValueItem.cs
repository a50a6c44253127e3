/*
 * Pairs a cell address with a value and an optional formatting. Equality and hashing use only the
 * address and value, so items that differ only in formatting count as equal.
 */
namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
  using ElvaVio.Common;
  using ElvaVio.OfficeConnect.Common;
  using System.Diagnostics;

  [DebuggerDisplay("Adr:{CellAddress} Val:{CellValue} Frm:{CellFormatting}")]
  public sealed class CellValueItem
  {
    public CellAddress CellAddress { get; }
    public CellValue CellValue { get; }
    public CellFormatting CellFormatting { get; }

    /// <summary>
    /// Formatting is left at its zero default, None.
    /// </summary>
    public CellValueItem(CellAddress cellAddress, CellValue cellValue)
    {
      this.CellAddress = cellAddress;
      this.CellValue = cellValue;
    }

    public CellValueItem(CellAddress cellAddress, CellValue cellValue, CellFormatting cellFormatting) : this(cellAddress, cellValue)
    {
      this.CellFormatting = cellFormatting;
    }

    public override bool Equals(object obj)
    {
      return (obj as CellValueItem) is CellValueItem cellValueItem
        && this.Equals(cellValueItem);
    }

    public bool Equals(CellValueItem other)
    {
      // CellValue defines no == operator, so values match only when they are the same instance,
      // not when they wrap equal contents.
      return other != null
        && this.CellAddress == other.CellAddress
        && this.CellValue == other.CellValue;
    }

    public override int GetHashCode()
    {
      return GeneralUtility.CombineHashCodes(this.CellAddress, this.CellValue);
    }
  }
}
