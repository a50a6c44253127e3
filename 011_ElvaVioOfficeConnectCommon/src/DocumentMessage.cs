// ElvaVio.OfficeConnect.Common.DocumentMessage
using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common;

/// <summary>
/// Result message tied to a sheet and a cell address. A row or column of zero leaves that part of
/// the address absent.
/// </summary>
public class DocumentMessage : ResultMessage
{
	public CellAddress Address { get; private set; }

	public int Row => Address.Row;

	public int Column => Address.Column;

	public string Sheet { get; }

	public int SheetIndex { get; set; }

	/// <summary>
	/// Copies text, type and tag from another message; a null source gives null text and type None.
	/// Sheet stays null and Address stays empty.
	/// </summary>
	public DocumentMessage(ResultMessage message)
		: base(message?.Message, message?.MessageType ?? ResultMessageType.None, message?.Tag)
	{
	}

	/// <summary>
	/// Rejects a negative row or column. Zero is allowed and means that part is absent.
	/// </summary>
	public DocumentMessage(string message, ResultMessageType type, string sheet, int row, int column)
		: base(message, type)
	{
		if (row < 0)
		{
			throw new ArgumentOutOfRangeException("row", "Value must be greater than or equal to 0.");
		}
		if (column < 0)
		{
			throw new ArgumentOutOfRangeException("column", "Value must be greater than or equal to 0.");
		}
		Sheet = sheet;
		Address = new CellAddress(row, column);
	}

	/// <summary>
	/// Address has a private setter, so this is the only way to move a message after construction.
	/// </summary>
	public void ChangeAddress(CellAddress address)
	{
		Address = address;
	}
}
