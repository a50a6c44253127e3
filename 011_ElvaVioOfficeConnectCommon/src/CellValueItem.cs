/*
 * Pairs a cell address with a cell value. Equality needs an equal address and the very same
 * CellValue instance.
 */
using System.Diagnostics;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common;

[DebuggerDisplay("Adr:{CellAddress} Val:{CellValue} Frm:{CellFormatting}")]
public sealed class CellValueItem
{
    public CellAddress CellAddress { get; }

    public CellValue CellValue { get; }

    public CellValueItem(CellAddress cellAddress, CellValue cellValue)
    {
        CellAddress = cellAddress;
        CellValue = cellValue;
    }

    public override bool Equals(object obj)
	{
		if (!(obj is CellValueItem cellValueItem))
		{
			return false;
		}
		return Equals(cellValueItem);
	}

	public bool Equals(CellValueItem other)
	{
		if (other == null)
		{
			return false;
		}
		if (CellAddress == other.CellAddress)
		{
			// The object cast makes this a reference comparison, so two separate CellValue<int>(5)
			// objects are unequal.
			return (object)CellValue == other.CellValue;
		}
		return false;
	}

	public override int GetHashCode()
	{
		return GeneralUtility.CombineHashCodes(CellAddress, CellValue);
	}
}
