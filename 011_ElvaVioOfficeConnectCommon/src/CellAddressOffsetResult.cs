/*
 * Maps sheet ids to their combined row and column offsets. A later entry for the same sheet
 * replaces the earlier one.
 */
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Common;

public class CellAddressOffsetResult
{
	private readonly Dictionary<Guid, CellAddressCombinedOffsets> sheetOffsets = new Dictionary<Guid, CellAddressCombinedOffsets>();

	public void AddSheetOffset(Guid sheetId, CellAddressCombinedOffsets offset)
	{
		sheetOffsets[sheetId] = offset;
	}

	/// <summary>
	/// Returns null for a sheet that has no entry.
	/// </summary>
	public CellAddressCombinedOffsets GetSheetOffset(Guid sheetId)
	{
		sheetOffsets.TryGetValue(sheetId, out var value);
		return value;
	}
}
