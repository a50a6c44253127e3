/*
 * Adds a typed sheet key to a document message. A cell message has both row and column set, while
 * a document-level message has the default key and an empty address.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common;

public class DocumentMessage<T> : DocumentMessage
{
	public T SheetKey { get; }

	public bool IsCellMessage => Row != 0 && Column != 0;

	public bool IsDocumentMessage => EqualityComparer<T>.Default.Equals(SheetKey, default(T)) && base.Address.IsEmpty;

	public DocumentMessage(string message, ResultMessageType type, T sheetKey, int row, int column)
		: this(message, type, sheetKey, string.Empty, row, column)
	{
	}

	/// <summary>
	/// Forbids type None, which the base constructor allows. The shorter overload passes an empty
	/// sheet name.
	/// </summary>
	public DocumentMessage(string message, ResultMessageType type, T sheetKey, string sheet, int row, int column)
		: base(message, type, sheet, row, column)
	{
		if (type == ResultMessageType.None)
		{
			throw new ArgumentException("Value can't be None.", "type");
		}
		SheetKey = sheetKey;
	}

	/// <summary>
	/// Built from another message, so the address stays empty and only the key decides
	/// IsDocumentMessage.
	/// </summary>
	public DocumentMessage(ResultMessage message, T sheetKey)
		: this(message)
	{
		SheetKey = sheetKey;
	}

	public DocumentMessage(ResultMessage message)
		: base(message)
	{
	}
}
