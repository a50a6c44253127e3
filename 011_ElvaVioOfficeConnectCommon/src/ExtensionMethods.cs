/*
 * Adjacency tests for cell addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Common;

public static class ExtensionMethods
{
	/// <summary>
	/// Sorts by CellAddress ordering and requires each consecutive pair to be one step apart; empty
	/// or single-item input passes. Example: (1,1),(1,2),(2,1) fails because (1,2) and (2,1) differ
	/// in both parts.
	/// </summary>
	public static bool AreContiguous(this IEnumerable<CellAddress> cellAddresses)
	{
		if (cellAddresses == null)
		{
			throw new ArgumentNullException("cellAddresses");
		}
		CellAddress cellAddress = default(CellAddress);
		foreach (CellAddress item in cellAddresses.OrderBy((CellAddress l) => l))
		{
			if (cellAddress != default(CellAddress) && !cellAddress.IsContiguous(item))
			{
				return false;
			}
			cellAddress = item;
		}
		return true;
	}

	public static bool IsContiguous(this CellAddress cellAddress1, CellAddress cellAddress2)
	{
		return Math.Abs(cellAddress2.Row - cellAddress1.Row) + Math.Abs(cellAddress2.Column - cellAddress1.Column) == 1;
	}
}
