/*
 * Collects row and column offsets keyed by a threshold index and applies their combined sum to an
 * address. Each threshold stores one offset and a flag saying whether the threshold index itself
 * also moves. Adding the same threshold again replaces the earlier entry.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Common;

public class CellAddressCombinedOffsets
{
	/// <summary>
	/// Maps a threshold row to its offset and to whether that threshold row itself shifts.
	/// </summary>
	private readonly SortedList<int, (int, bool)> rowOffsets;

	private readonly SortedList<int, (int, bool)> columnOffsets;

	public CellAddressCombinedOffsets()
	{
		rowOffsets = new SortedList<int, (int, bool)>();
		columnOffsets = new SortedList<int, (int, bool)>();
	}

	public void AddRowOffset(int target, int offset)
	{
		AddRowOffset(target, offset, shiftTargetRow: false);
	}

	public void AddRowOffset(int target, int offset, bool shiftTargetRow)
	{
		rowOffsets[target] = (offset, shiftTargetRow);
	}

	public void AddColumnOffset(int target, int offset)
	{
		AddColumnOffset(target, offset, shiftTargetColumn: false);
	}

	public void AddColumnOffset(int target, int offset, bool shiftTargetColumn)
	{
		columnOffsets[target] = (offset, shiftTargetColumn);
	}

	/// <summary>
	/// Sums every offset whose threshold lies below the address part, or at it when the flag is
	/// set. Example: entries (3, +2, false) and (5, -1, true) move row 5 by +1 to row 6 and leave
	/// row 3 unchanged. A zero part is never shifted.
	/// </summary>
	public CellAddress Apply(CellAddress address)
	{
		int rowShift = 0;
		if (address.Row > 0)
		{
			foreach (KeyValuePair<int, (int, bool)> rowOffset in rowOffsets)
			{
				if (rowOffset.Value.Item2 && address.Row >= rowOffset.Key)
				{
					rowShift += rowOffset.Value.Item1;
				}
				else if (address.Row > rowOffset.Key)
				{
					rowShift += rowOffset.Value.Item1;
				}
			}
		}
		int columnShift = 0;
		if (address.Column > 0)
		{
			foreach (KeyValuePair<int, (int, bool)> columnOffset in columnOffsets)
			{
				if (columnOffset.Value.Item2 && address.Column >= columnOffset.Key)
				{
					columnShift += columnOffset.Value.Item1;
				}
				else if (address.Column > columnOffset.Key)
				{
					columnShift += columnOffset.Value.Item1;
				}
			}
		}
		// Returns the input unchanged when no shift applies, skipping Offset and its range checks.
		if (rowShift == 0 && columnShift == 0)
		{
			return address;
		}
		return address.Offset(rowShift, columnShift);
	}
}
